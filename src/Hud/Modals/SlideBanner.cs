/*
 * Slides a banner horizontally from x 700 to x 50, holds it for five seconds, slides it back and
 * then hides the modal. The sequence is built once in Awake with auto-kill off so each Show can
 * restart it, and OnDestroy kills it.
 */
using DG.Tweening;
using UnityEngine;

namespace Game.Hud.Modals
{
    public class SlideBanner : AbstractModal
    {
        public GameObject StoryBanner;
        public GameObject FullGameBanner;
        public RectTransform BannerRect;
        
        private float endPosition = 50f;
        private float startPosition = 700f;
        private float showTime = 5f;
        private Sequence ShowSequence;

        protected override void Awake()
        {
            base.Awake();
            // Puts the banner at the start position before the first Show.
            BannerRect.anchoredPosition = new Vector2(startPosition, BannerRect.anchoredPosition.y);
            // Timing: 0.5 s in, a 5 s hold as the delay on the return tween, 0.5 s out, then Hide,
            // about 6 s after Show.
            ShowSequence = DOTween.Sequence()
                .Join(BannerRect.DOAnchorPosX(endPosition, 0.5f).SetEase(Ease.InOutSine))
                .Append(BannerRect.DOAnchorPosX(startPosition, 0.5f).SetEase(Ease.InOutSine).SetDelay(showTime))
                .AppendCallback(() => Hide())
                .SetAutoKill(false)
                .OnKill(() => ShowSequence = null);
        }

        private void OnDestroy()
        {
            ShowSequence?.Kill();
        }

        public override void Show()
        {
            base.Show();
            ShowSequence?.Restart();
        }
    }
}
