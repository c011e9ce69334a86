/*
 * Shows the remove button only while the pointer is over the badge; it is hidden in Awake and
 * again on pointer exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud.MainMenu
{
    public class ScoreInfoBadge : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject RemoveButton;

        private void Awake()
        {
            RemoveButton.SetActive(false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            RemoveButton.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            RemoveButton.SetActive(true);
        }
    }
}
