/*
 * Mirrors the slider value on any pointer press, e.g. 0.25 becomes 0.75, so a 0 to 1 slider flips
 * between its ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Hud
{
    public class SliderClickChange : MonoBehaviour, IPointerDownHandler
    {

        public Slider Slider;

        public void OnPointerDown(PointerEventData eventData)
        {
            Slider.value = 1 - Slider.value;
        }
    }
}
