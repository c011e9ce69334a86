/*
 * Adds a press animation to the hover shake of the base class. A reusable sequence shrinks the
 * target to 91% over 0.06 s, then returns it to full size over 0.1 s, and each click restarts it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace Game.Hud {
    public class ButtonJuice : ButtonJuiceWithoutClick, IPointerClickHandler {
        private Sequence clickSequence;

        protected override void Awake() {
            base.Awake();
            // Auto-kill is off so the sequence survives for reuse. If it is killed, OnKill nulls
            // the field and later clicks skip it.
            clickSequence = DOTween.Sequence().Append(Target.DOScale(0.91f, 0.06f))
                .Append(Target.DOScale(1f, 0.1f))
                .SetAutoKill(false)
                .OnKill(() => clickSequence = null);
        }

        public void OnPointerClick(PointerEventData eventData) {
            clickSequence?.Restart();
        }

        private void OnDestroy() {
            clickSequence?.Kill();
        }

    }
}
