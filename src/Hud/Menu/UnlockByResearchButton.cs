/*
 * When Enabled is set, a pointer down on the button while it is not interactable opens the
 * research view for the linked Research. An interactable button is left to handle its own clicks.
 */
using Game.Context;
using Game.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
    [RequireComponent(typeof(Button))]
    public class UnlockByResearchButton : MonoBehaviour, IPointerDownHandler
    {
        [HideInInspector]
        public Button Button;
        public bool Enabled;
        public ResearchController.Research Research;

        private void Awake()
        {
            Button = GetComponent<Button>();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (Button == null || Button.interactable || !Enabled) return;
            // Nothing happens when no game controllers are present.
            if (Ctx.Deps.GameControllers != null)
            {
                Ctx.Deps.GameButtons.ShowResearch(Ctx.Deps.ResearchController.GetResearchItem(Research));
            }
        }
    }
}
