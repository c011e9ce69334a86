/*
 * Runs the end-of-story screen: game time is stopped while it is open, a staged tween sequence
 * reveals its three panels, and another fades them away before the modal closes. Awake builds both
 * sequences once and resets the layout. Each Show puts the text and the link back to their start
 * offsets, fully transparent, before replaying the reveal. Hide resumes time, finishes any running
 * reveal, then replays the fade-out. The two button handlers reuse the fade-out and attach a save,
 * followed by a scene change, to its completion.
 */
#nullable enable
using DG.Tweening;
using Game.Context;
using Game.Hud.Modals;
using TMPro;
using UnityEngine;

namespace Game.Story
{
    public class EndOfStoryScreen : AbstractModal
    {
        [Header("Text")]
        public TextMeshProUGUI TitleText = null!;
        public TextMeshProUGUI DescriptionText = null!;

        [Header("Steam links")]
        public RectTransform FullGameLinkRect = null!;

        [Header("Layout")] 
        public CanvasGroup LeftGroup = null!;
        public CanvasGroup RightGroup = null!;
        public CanvasGroup BottomGroup = null!;

        private Sequence? showSequence;
        private Sequence? hideSequence;

        private readonly float effectTime = 1f;
        private readonly float hideFadeTime = 0.5f;

        /// <summary>
        /// Offsets along x that the text (from the left) and the link (from the right) slide in
        /// from; both end at x = 0.
        /// </summary>
        private readonly float textSlideInBeginPosition = -200f;
        private readonly float GameLinksBeginPosition = 200f;

        protected override void Awake()
        {
            base.Awake();

            CreateShowSequence();
            CreateHideSequence();

            InitScreen();
        }

        private void OnDestroy() => showSequence?.Kill();

        private void CreateShowSequence()
        {
            // Stages run in turn: Join adds to the current stage and Append starts a new one after
            // it. The left panel fades while the title and description slide in, the description
            // 0.1 s behind. Then the right panel and the link arrive, with the link wobbling a
            // second later, and the bottom panel fades last.
            showSequence = DOTween.Sequence()
                //Left group
                .Join(LeftGroup.DOFade(1f, effectTime / 2f))
                .Join(TitleText.rectTransform.DOAnchorPosX(0f, effectTime).SetEase(Ease.OutBounce))
                .Join(DescriptionText.rectTransform.DOAnchorPosX(0f, effectTime).SetEase(Ease.OutBounce).SetDelay(0.1f))
                //Right group
                .Append(RightGroup.DOFade(1f, effectTime / 2f))
                .Join(FullGameLinkRect.DOAnchorPosX(0f, effectTime).SetEase(Ease.OutBounce))
                .Join(FullGameLinkRect.DOPunchRotation(new Vector3(1, 1, 1), effectTime).SetDelay(effectTime))
                //Bottom group
                .Append(BottomGroup.DOFade(1f, effectTime))
                // finish
                .SetAutoKill(false).OnKill(() => showSequence = null);
        }

        private void CreateHideSequence()
        {
            // About one second in all: the bottom panel fades over 0.5 s, then the left and right
            // panels fade together over another 0.5 s, and only then is the modal closed.
            hideSequence = DOTween.Sequence()
                //Bottoom group
                .Append(BottomGroup.DOFade(0f, hideFadeTime))
                .Append(LeftGroup.DOFade(0f, hideFadeTime)).Join(RightGroup.DOFade(0f, hideFadeTime))
                // finish
                .AppendCallback(() => base.Hide())
                .SetAutoKill(false).OnKill(() => hideSequence = null);
        }

        private void InitScreen()
        {
            LeftGroup.alpha = 0f;
            RightGroup.alpha = 0f;
            BottomGroup.alpha = 0f;

            TitleText.rectTransform.anchoredPosition = new Vector2(textSlideInBeginPosition, TitleText.rectTransform.anchoredPosition.y);
            DescriptionText.rectTransform.anchoredPosition = new Vector2(textSlideInBeginPosition, DescriptionText.rectTransform.anchoredPosition.y);
            FullGameLinkRect.anchoredPosition = new Vector2(GameLinksBeginPosition, FullGameLinkRect.anchoredPosition.y);
        }

        public override void Show()
        {
            Ctx.Deps.GameControllers.TimeController.Stopped = true;

            InitScreen();
            base.Show();
            showSequence!.Restart();
        }

        public override void Hide()
        {
            Ctx.Deps.GameControllers.TimeController.Stopped = false;

            if (showSequence!.IsPlaying())
                showSequence!.Complete();

            hideSequence!.Restart();
        }

        /// <summary>
        /// Each click sets the completion callback of the reused hide sequence. Saving waits for the
        /// fade-out to finish, and the menu loads only after the save completes.
        /// </summary>
        public void MainMenuClicked()
        {
            hideSequence!.OnComplete(() =>
                    Ctx.Deps.GameController.SaveGameAndWait(s => Ctx.Deps.GameController.MainMenu()))
                .Restart();
        }

        public void RestartClicked()
        {
            hideSequence!.OnComplete(() =>
                    Ctx.Deps.GameController.SaveGameAndWait(s => Ctx.Deps.GameController.RestartLevel()))
                .Restart();
        }
    }
}
