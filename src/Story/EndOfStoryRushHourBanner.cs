/*
 * Shows a banner that fades in and bounces into place, then fades and slides back out before the
 * modal closes. Awake builds both tweens once and parks the banner at its start height, fully
 * transparent. Show opens the modal and plays a freshly built entry tween after an optional delay.
 * Hide finishes any running entry tween, then replays the exit tween, whose last step closes the
 * modal.
 */
#nullable enable
using DG.Tweening;
using Game.Hud.Modals;
using UnityEngine;

namespace Game.Story
{
    public class EndOfStoryRushHourBanner : AbstractModal
    {
        public RectTransform BannerRect = null!;
        public CanvasGroup BannerGroup = null!;

        private Sequence? showSequence;
        private Sequence? hideSequence;

        private readonly float endPosition;
        private readonly float effectTime = 1f;
        /// <summary>
        /// Anchored y the banner starts from on show and slides back to on hide.
        /// </summary>
        private readonly float startPosition = -100f;

        protected override void Awake()
        {
            base.Awake();

            CreateShowSequence();
            CreateHideSequence();

            BannerRect.anchoredPosition = new Vector2(BannerRect.anchoredPosition.x, startPosition);
            BannerGroup.alpha = 0.00f;
        }

        private void OnDestroy() => showSequence?.Kill();

        private void CreateShowSequence()
        {
            // The fade and the slide run side by side, each lasting effectTime. Auto-kill is off
            // so the sequence can be replayed, and killing it clears the field.
            showSequence = DOTween.Sequence()
                // group
                .Join(BannerGroup.DOFade(1F, effectTime))
                .Join(BannerRect.DOAnchorPosY(endPosition, effectTime).SetEase(Ease.OutBounce))
                // finish
                .SetAutoKill(false).OnKill(() => showSequence = null);
        }

        private void CreateHideSequence()
        {
            hideSequence = DOTween.Sequence()
                // group
                .Join(BannerGroup.DOFade(0F, effectTime))
                .Join(BannerRect.DOAnchorPosY(startPosition, effectTime))
                // finish
                .AppendCallback(() => base.Hide())
                .SetAutoKill(false).OnKill(() => hideSequence = null);
        }

        public void Show(float showDelay = 0f)
        {
            base.Show();

            showSequence = DOTween.Sequence()
                .Join(BannerGroup.DOFade(1F, effectTime))
                .SetDelay(showDelay)
                .Join(BannerRect.DOAnchorPosY(endPosition, effectTime).SetEase(Ease.OutBounce))
                .SetAutoKill(false).OnKill(() => showSequence = null)
                .Play();
        }

        public override void Hide()
        {
            // Completing the entry tween first keeps it from still running while the exit tween
            // plays.
            if (showSequence!.IsPlaying())
                showSequence!.Complete();

            hideSequence!.Restart();
        }
    }
}
