/*
 * Modal with tweened entry and exit animations. Awake builds one show sequence and one hide
 * sequence, both kept alive for reuse, and sets the initial hidden layout. Show resets that layout
 * and replays the show sequence. Hide finishes any running show and plays the hide sequence, which
 * calls the base modal Hide once its fades end. The two button handlers reuse the hide sequence
 * and attach navigation to its completion.
 */
using DG.Tweening;
using Game.Hud.Modals;
using TMPro;
using UnityEngine;
using static Game.Context.Ctx;

namespace Game.Story
{
    public class EndOfDemoScreen : AbstractModal
    {
        [Header("Text")]
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;

        [Header("Steam links")]
        public RectTransform FullGameLinkRect;
        public RectTransform StoryGameLinkRect;

        [Header("Layout")]
        public CanvasGroup LeftGroup;
        public CanvasGroup RightGroup;
        public CanvasGroup BottomGroup;

        /// <summary>
        /// Timing unit for the show sequence: group fades take half of it, while slides and punches
        /// take all of it.
        /// </summary>
        private readonly float effectTime = 1f;
        private readonly float hideFadeTime = 0.5f;
        /// <summary>
        /// Starting x offsets: the text begins 200 to the left of its resting x of 0 and the links
        /// 200 to the right, and the show sequence tweens both to 0.
        /// </summary>
        private readonly float textSlideInBeginPosition = -200f;
        private readonly float GameLinksBeginPosition = 200f;

        private Sequence showSequence;
        private Sequence hideSequence;

        /// <summary>
        /// Runs once per instance, so each sequence is created once and then replayed with Restart
        /// on every Show and Hide.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            CreateShowSequence();
            CreateHideSequence();
            InitScreen();
        }

        private void OnDestroy()
        {
            // Only the show sequence is killed here; its OnKill callback clears the field.
            showSequence?.Kill();
        }

        private void CreateShowSequence()
        {
            // With effectTime 1, the left fade runs 0 to 0.5s, the title slides 0 to 1s and the
            // description 0.1 to 1.1s. The right group then starts at about 1.1s, the full-game
            // punch waits a further 1s and ends near 3.1s, and the bottom fade runs about 3.1 to
            // 4.1s. SetAutoKill(false) keeps the sequence alive after it completes so Restart can
            // replay it.
            showSequence = DOTween.Sequence()
              .Join(LeftGroup.DOFade(1, effectTime / 2))
              .Join(TitleText.rectTransform.DOAnchorPosX(0, effectTime).SetEase(Ease.OutBounce))
              .Join(DescriptionText.rectTransform.DOAnchorPosX(0, effectTime).SetEase(Ease.OutBounce).SetDelay(0.1f))
              .Append(RightGroup.DOFade(1, effectTime / 2))
              .Join(FullGameLinkRect.DOAnchorPosX(0, effectTime).SetEase(Ease.OutBounce))
              .Join(StoryGameLinkRect.DOAnchorPosX(0, effectTime).SetEase(Ease.OutBounce).SetDelay(0.1f))
              .Join(FullGameLinkRect.DOPunchRotation(new Vector3(1, 1, 1), effectTime, 10, 1).SetDelay(effectTime))
              .Join(StoryGameLinkRect.DOPunchRotation(new Vector3(1, 1, 1), effectTime, 10, 1).SetDelay(0.5f))
              .Append(BottomGroup.DOFade(1, effectTime))
              .SetAutoKill(false)
              .OnKill(() => showSequence = null);
        }

        private void CreateHideSequence()
        {
            // The bottom group fades first over 0.5s, then the left and right groups fade together
            // over 0.5s. Only after about 1s does the callback call the base modal Hide, bypassing
            // this class's override.
            hideSequence = DOTween.Sequence()
                .Append(BottomGroup.DOFade(0, hideFadeTime))
                .Append(LeftGroup.DOFade(0, hideFadeTime))
                .Join(RightGroup.DOFade(0, hideFadeTime))
                .AppendCallback(() =>
                {
                    base.Hide();
                })
                .SetAutoKill(false)
                .OnKill(() => hideSequence = null);
        }

        /// <summary>
        /// Returns every animated element to its pre-show state: groups fully transparent, and text
        /// and links shifted off their resting x while each keeps its y.
        /// </summary>
        private void InitScreen()
        {
            LeftGroup.alpha = 0;
            RightGroup.alpha = 0;
            BottomGroup.alpha = 0;

            TitleText.rectTransform.anchoredPosition = new Vector2(
                x: textSlideInBeginPosition,
                TitleText.rectTransform.anchoredPosition.y);

            DescriptionText.rectTransform.anchoredPosition = new Vector2(
                x: textSlideInBeginPosition,
                DescriptionText.rectTransform.anchoredPosition.y);

            FullGameLinkRect.anchoredPosition = new Vector2(
               x: GameLinksBeginPosition,
               FullGameLinkRect.anchoredPosition.y);

            StoryGameLinkRect.anchoredPosition = new Vector2(
                x: GameLinksBeginPosition,
                StoryGameLinkRect.anchoredPosition.y);
        }

        public override void Show()
        {
            // Resetting first makes a repeated Show start from the hidden layout rather than from
            // the last shown one.
            InitScreen();
            base.Show();
            showSequence.Restart();
        }

        public override void Hide()
        {
            // Completing jumps a running show to its end state, so the hide fades start from full
            // opacity instead of from a partial value.
            if (showSequence.IsPlaying())
                showSequence.Complete();

            hideSequence.Restart();
        }

        /// <summary>
        /// The callback is added after the base Hide call, so navigation happens only once the fade
        /// is done. Each click sets the completion callback of the reused sequence.
        /// </summary>
        public void MainMenuClicked()
        {
            hideSequence.OnComplete(() =>
            {
                Deps.GameController.MainMenu();
            }).Restart();
        }

        /// <summary>
        /// Same pattern as MainMenuClicked, restarting the level after the fades; the OnComplete
        /// set here replaces any callback set by an earlier click.
        /// </summary>
        public void RestartClicked()
        {
            hideSequence.OnComplete(() =>
            {
                Deps.GameController.RestartLevel();
            }).Restart();
        }
    }
}
