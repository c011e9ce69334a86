/*
 * Presents an animated game-over screen after a train collision. Awake makes every group
 * transparent, moves the title, description and score to their start offsets and builds a reusable
 * show tween sequence and a hide tween sequence. Both sequences are killed in OnDestroy.
 * ShowTrainCrashGameOver fills the texts, picks the restart or load-save button, focuses the
 * camera on the first train and starts a coroutine that shows the modal after one delay and plays
 * the show sequence after another. The button handlers only forward to the game controller.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Modals
{
    public class GameOverModal : AbstractModal
    {
        [Header("Text")]
        public TMPro.TextMeshProUGUI TitleText;
        public TMPro.TextMeshProUGUI DescriptionText;
        public TMPro.TextMeshProUGUI ScoreText;
        
        [Header("Moving elements")]
        public RectTransform TitleRect;
        public RectTransform DescriptionRect;
        public RectTransform ScoreRect;

        [Space] 
        public CanvasGroup TextGroup;
        public CanvasGroup ScoreGroup;
        public CanvasGroup ButtonsGroup;
        public CanvasGroup RatingGroup;

        [Header("Buttons")]
        public UIElements.MultiTargetButton RestartButton;
        public UIElements.MultiTargetButton LoadLastSaveButton;
        
        [Space]
        public MapRating MapRating;
        
        [Header("Localizations")]
        public CachedLocalizedString LsGameOverTrainCollisionTitle;
        public CachedLocalizedString LsGameOverTrainCollisionDescription;
        public CachedLocalizedString LsScoreText;

        /// <summary>
        /// effectTime is the length in seconds of each show step, and hideTime is the length of
        /// each hide fade.
        /// </summary>
        private readonly float effectTime = 1f;
        private readonly float hideTime = 0.5f;
        
        /// <summary>
        /// ShowTrainCrashGameOver waits the camera-zoom delay before Show and the blur delay after
        /// it, so the first tween starts 1 + 1.5 = 2.5 s after the call.
        /// </summary>
        private readonly float sequenceDelayForBlur = 1.5f;
        private readonly float sequenceDelayForCameraZoom = 1f;
        private readonly float scoreDefaultFontSize = 200;
        private readonly float scoreZoomedFontSize = 200;

        /// <summary>
        /// scoreEndPosition has no initializer, so it is 0 and the score slides from y 200 to y 0.
        /// </summary>
        private readonly float scoreBeginPosition = 200;
        private readonly float scoreEndPosition;
        /// <summary>
        /// The title starts 200 to the right and the description 200 to the left (negated in
        /// Awake), and both slide to x 0.
        /// </summary>
        private readonly float textBeginPosition = 200;
        
        private Sequence showSequence;
        private Sequence hideSequence;

        
        protected override void Awake()
        {
            base.Awake();
            
            // Show activates Content about 1.5 s before the sequence plays, and zero alpha keeps
            // the content invisible during that wait.
            TextGroup.alpha = 0;
            ScoreGroup.alpha = 0;
            ButtonsGroup.alpha = 0;
            RatingGroup.alpha = 0;
            
            TitleRect.anchoredPosition = new Vector2(textBeginPosition, TitleRect.anchoredPosition.y);
            DescriptionRect.anchoredPosition = new Vector2(-textBeginPosition, DescriptionRect.anchoredPosition.y);
            ScoreRect.anchoredPosition = new Vector2(ScoreRect.anchoredPosition.x, scoreBeginPosition);
            ScoreText.fontSize = scoreDefaultFontSize;
            
            // Join runs a step alongside the previous one and Append starts it after everything
            // before has finished. With effectTime 1 the text runs from 0 to 1 s, the score from 1
            // to 2 s, the rating from 2 to 3 s and the buttons from 3 to 4 s.
            showSequence = DOTween.Sequence()
                .Join(TextGroup.DOFade(1, effectTime).SetEase(Ease.OutBounce))
                .Join(TitleRect.DOLocalMoveX(0, effectTime).SetEase(Ease.OutBounce))
                .Join(DescriptionRect.DOLocalMoveX(0, effectTime).SetEase(Ease.OutBounce))
                .Append(ScoreGroup.DOFade(1, effectTime).SetEase(Ease.OutBounce))
                .Join(DOTween.To(
                        () => ScoreText.fontSize,
                        value => ScoreText.fontSize = value,
                        scoreZoomedFontSize, effectTime)
                    .SetEase(Ease.InOutFlash, 7, 1))
                .Join(ScoreRect.DOAnchorPosY(scoreEndPosition, effectTime).SetEase(Ease.InOutFlash, 5, 1))
                .Append(RatingGroup.DOFade(1, effectTime))
                .Append(ButtonsGroup.DOFade(1, effectTime).SetEase(Ease.OutExpo))
                .SetAutoKill(false)
                .OnKill(() => showSequence = null);

            hideSequence = DOTween.Sequence()
                .Join(TextGroup.DOFade(0, hideTime))
                .Join(ScoreGroup.DOFade(0, hideTime))
                .Join(ButtonsGroup.DOFade(0, hideTime))
                .SetAutoKill(false)
                .OnKill(() => hideSequence = null);
        }

        private void OnDestroy()
        {
            // Killing the sequences here stops tweens whose UI targets are being destroyed, and
            // OnKill nulls the fields.
            showSequence?.Kill();
            hideSequence?.Kill();
        }

        /**
         * Results in an animated gameover modal with text differing based on the scenario
        */
        public void ShowTrainCrashGameOver(bool loadSaveInsteadOfRestart, string train1, string train2)
        {
            TitleText.text = LsGameOverTrainCollisionTitle.GetLocalizedString();
            // The train identifiers fill the description template, and the result is passed
            // through ReplaceHighlight before it is shown.
            LsGameOverTrainCollisionDescription.FillLocalizedString(
                s => DescriptionText.text = StringUtils.ReplaceHighlight(s), train1, train2);

            MapRating.ShowRatingScreen();

            if (Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel ==
                Game.Level.ScoringModel.Score)
            {
                // The text is set through a callback, and ShowSequenceAfterBlur calls
                // RefreshString on it again after the sequence restarts.
                LsScoreText.FillLocalizedString(s => ScoreText.text = s, 
                    Context.Ctx.Deps.GameControllers.IncreasingScore.Score.ToString());
            }
            else
            {
                // in the decreasing/level mode, we do not want to display score
                ScoreRect.gameObject.SetActive(false);
            }

            // Exactly one of the two buttons is visible, chosen by loadSaveInsteadOfRestart.
            RestartButton.gameObject.SetActive(!loadSaveInsteadOfRestart);
            LoadLastSaveButton.gameObject.SetActive(loadSaveInsteadOfRestart);
            
            // Focus camera on affected train
            Context.Ctx.Deps.CameraController.FocusCameraToTrain(Context.Ctx.Deps.TrainRepository.GetTrainByReportingNumber(train1), false, true, false);
            
            StartCoroutine(ShowSequenceAfterBlur(showSequence, sequenceDelayForCameraZoom));
        }
        
        /// <summary>
        /// Each step is ordered: first the extra delay, then Show adds the overlay and activates
        /// Content, then a wait for the blur, then the sequence replays from its start. A sequence
        /// that has already been killed is null, and Restart is then skipped.
        /// </summary>
        private IEnumerator ShowSequenceAfterBlur(Sequence delayedSequence, float optionalExtraDelay = 0f)
        {
            yield return new WaitForSeconds(optionalExtraDelay);
            Show();
            yield return new WaitForSeconds(sequenceDelayForBlur);
            delayedSequence?.Restart();
            LsScoreText.RefreshString();
        }

        /// <summary>
        /// These handlers do not hide the modal; the game controller takes over from here.
        /// </summary>
        public void MainMenuClicked()
        {
            Context.Ctx.Deps.GameController.MainMenu();
        }

        public void LoadLastSaveClicked()
        {
            Context.Ctx.Deps.GameController.LoadLastSave();
        }
        
        public void RestartClicked()
        {
            Context.Ctx.Deps.GameController.RestartLevel();
        }

        public void ShowSavesClicked()
        {
            Context.Ctx.Deps.GameController.ShowSaves();
        }
    }
}
