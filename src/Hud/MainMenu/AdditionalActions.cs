/*
 * Hides its own game object as soon as the pointer leaves it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud.MainMenu
{
    public class AdditionalActions
        : MonoBehaviour, IPointerExitHandler
    {
        public void OnPointerExit(PointerEventData eventData)
        {
            gameObject.SetActive(false);
        }
    }
}
