/*
 * Flashes a saved notice: the canvas group fades in over half a second, holds for half a second,
 * fades out over half a second, and then deactivates the object. The sequence is built once, with
 * auto-kill off, so Show can restart it.
 */
using UnityEngine;
using DG.Tweening;

namespace Game.Hud
{
    public class SavedIndicator : MonoBehaviour
    {
        public CanvasGroup Group;
        private Sequence flashSavedIndicator;

        private void Awake()
        {
            flashSavedIndicator = DOTween.Sequence()
                .Join(Group.DOFade(1.0f, 0.5f))
                .Append(Group.DOFade(0.0f, 0.5f).SetDelay(0.5f))
                .OnComplete(() => { gameObject.SetActive(false); })
                .SetAutoKill(false)
                .OnKill(() => { flashSavedIndicator = null; });
        }

        public void Show()
        {
            // Starts from transparent, so every restart fades in from zero.
            Group.alpha = 0;
            gameObject.SetActive(true);
            flashSavedIndicator.Restart();
        }

        private void OnDestroy()
        {
            // The OnKill callback then sets the field to null.
            flashSavedIndicator?.Kill();
        }
    }
}
