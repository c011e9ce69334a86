/*
 * Plays the configured FMOD event once at this object's position whenever it is clicked, or when
 * Play is called directly.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud {
    public class ClickSound : MonoBehaviour, IPointerClickHandler
    {

        public EventReference ClickAudio;

        public void OnPointerClick(PointerEventData eventData) {
            Play();
        }

        public void Play() {
            RuntimeManager.PlayOneShot(ClickAudio, transform.position);
        }
    }
}
