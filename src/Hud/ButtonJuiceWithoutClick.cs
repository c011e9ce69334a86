/*
 * Plays a short scale shake on a target, this object's transform by default, when the pointer
 * enters it. The tween is built once and kept alive for reuse. Each enter restarts it unless it is
 * still playing, and it is killed on destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Game.Hud {
    public class ButtonJuiceWithoutClick : MonoBehaviour, IPointerEnterHandler {
        public Transform Target;

        private Tweener shake;

        protected virtual void Awake() {
            if (Target == null) {
                Target = GetComponent<Transform>();
            }

            // Shake lasts 0.13 s with strength 0.05, vibrato 15, randomness 10, snapping on and
            // fade-out.
            shake = Target.DOShakeScale(0.13f, 0.05f, 15, 10f, true)
                .SetAutoKill(false)
                .OnKill(() => shake = null);
        }

        public void OnPointerEnter(PointerEventData eventData) {
            if (shake == null || shake.IsPlaying()) {
                return;
            }

            shake.Restart();
        }

        private void OnDestroy() {
            shake?.Kill();
        }
    }
}
