/*
 * Runs the end-of-level result modal. Show fills in the precision score, the penalization list and
 * which navigation buttons are visible, then hides the bottom UI, opens the modal and replays an
 * intro animation. Awake builds two DOTween sequences once, and the screen reuses them rather than
 * rebuilding them. Each button handler either hands control to the game or scene controllers or
 * calls Hide. Hide plays the fade-out sequence and only restores the bottom UI and closes the
 * modal when that sequence completes.
 */
using System.Collections.Generic;
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using Game.Level;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Score
{
    public class VictoryScreen : AbstractModal
    {
        
        public TextMeshProUGUI Title;
        
        [Space]
        public CanvasGroup ScoreGroup;
        public CanvasGroup PrecisionGroup;
        public TextMeshProUGUI Total;
        public TextMeshProUGUI Precision;
        public TextMeshProUGUI PrecisionMax;
        
        [Space]
        public CanvasGroup PenilizationGroup;
        public Toggle PenalizationToggle;
        public PenalizationList PenalizationList;
        public TextMeshProUGUI PenalizationCount;
        public TextMeshProUGUI PenalizationToggleIcon;
        
        [Space]
        public CanvasGroup RatingGroup;
        public MapRating MapRating;
        
        [Space]
        public CanvasGroup ButtonGroup;
        public GameObject MainMenuButton;
        public GameObject EditorButton;
        public GameObject ContinueTutorialButton;
        public GameObject RestartButton;
        
        /// <summary>
        /// Duration in seconds of each fade or scale step in both sequences.
        /// </summary>
        private readonly float effectTime = 0.5f;
        
        /// <summary>
        /// Both sequences are created in Awake with auto-kill disabled, so they survive completion
        /// and can be replayed with Restart. Their OnKill callbacks clear these fields, and
        /// OnDestroy kills them.
        /// </summary>
        private Sequence showScreenSequence;
        private Sequence hideScreenSequence;

        protected override void Awake()
        {
            base.Awake();
            CreateShowSequence();
            CreateHideSequence();
        }

        private void OnDestroy()
        {
            showScreenSequence?.Kill();
            showScreenSequence = null;
            
            hideScreenSequence?.Kill();
            hideScreenSequence = null;
        }

        private void CreateShowSequence()
        {
            // Starts every group invisible so the show sequence animates from zero. A
            // zero-duration fade that is played immediately sets the title alpha to 0 at once.
            Title.DOFade(0, 0).Play();
            ScoreGroup.alpha = 0;
            ScoreGroup.transform.localScale = Vector3.zero;
            PrecisionGroup.alpha = 0;
            PrecisionGroup.transform.localScale = Vector3.zero;
            PenilizationGroup.alpha = 0;
            RatingGroup.alpha = 0;
            ButtonGroup.alpha = 0;

            // Timeline: a 2 s delay, then six 0.5 s steps (title, score, precision, penalization,
            // rating, buttons). Score and precision fade and scale up together because of Join, so
            // the full intro lasts 2 + 6 × 0.5 = 5 s.
            showScreenSequence = DOTween.Sequence()
                .PrependInterval(2f)
                .Append(Title.DOFade(1, effectTime))
                .Append(ScoreGroup.DOFade(1, effectTime))
                .Join(ScoreGroup.transform.DOScale(new Vector3(1f, 1f, 1f), effectTime).SetEase(Ease.InOutElastic))
                .Append(PrecisionGroup.DOFade(1, effectTime))
                .Join(PrecisionGroup.transform.DOScale(new Vector3(1f, 1f, 1f), effectTime).SetEase(Ease.InOutElastic))
                .Append(PenilizationGroup.DOFade(1, effectTime))
                .Append(RatingGroup.DOFade(1, effectTime))
                .Append(ButtonGroup.DOFade(1, effectTime))
                .SetAutoKill(false)
                .OnKill(() => showScreenSequence = null);
        }
        
        private void CreateHideSequence()
        {
            // Finishes any running intro so its groups are not left partly faded.
            if (showScreenSequence.IsPlaying()) showScreenSequence.Complete();
            
            // The title fade is joined at time zero and five fades follow, so hiding takes 6 × 0.5
            // = 3 s with no initial delay.
            hideScreenSequence = DOTween.Sequence()
                .Join(Title.DOFade(0, effectTime))
                .Append(ScoreGroup.DOFade(0, effectTime))
                .Append(PrecisionGroup.DOFade(0, effectTime))
                .Append(PenilizationGroup.DOFade(0, effectTime))
                .Append(RatingGroup.DOFade(0, effectTime))
                .Append(ButtonGroup.DOFade(0, effectTime))
                .SetAutoKill(false)
                .OnKill(() => hideScreenSequence = null);
        }

        public void Show(int precision, int perfectScore, List<PenalizationLogEntry> penalizationLogEntries)
        {
            Precision.text = $"{precision:D}";
            PrecisionMax.text = $"{perfectScore:D}";
            // The percentage text comes from StringUtils.PercentCeiling100 using the raw precision
            // and the perfect score.
            Total.text = StringUtils.PercentCeiling100(precision, perfectScore);

            // Each Show resets the details toggle to off and deactivates the list, so the details
            // start collapsed even if they were open last time.
            PenalizationToggle.isOn = false;
            
            PenalizationList.PenalizationLogEntries = penalizationLogEntries;
            PenalizationList.gameObject.SetActive(false);
            // With an empty log the toggle is hidden, which leaves no way to open the list.
            PenalizationToggle.gameObject.SetActive(penalizationLogEntries.Count > 0);
            PenalizationCount.text = penalizationLogEntries.Count.ToString();
            PenalizationToggleIcon.text = "\uf0d8";
            
            EditorButton.gameObject.SetActive(Ctx.Deps.LevelController.StartSettings.FromEditor);            
            // The main menu and continue-tutorial buttons depend on the same PreviousSave check,
            // so exactly one of them is visible.
            MainMenuButton.SetActive(string.IsNullOrEmpty(Ctx.Deps.LevelController.StartSettings.PreviousSave));
            ContinueTutorialButton.SetActive(!string.IsNullOrEmpty(Ctx.Deps.LevelController.StartSettings.PreviousSave));
            
            MapRating.ShowRatingScreen();

            // base.Show runs before Restart, so the modal is open while the intro plays from its
            // hidden starting state.
            Ctx.Deps.GameController.HideUIBottom();
            base.Show();
            showScreenSequence.Restart();
        }

        public void MainMenuClicked()
        {
            Ctx.Deps.GameController.MainMenu();
        }

        public void EditorClicked()
        {
            Hide();
            
            // When no level is loaded, the null-conditional passes null to EditLevel.
            SceneController.Get().EditLevel(Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition);
        }
        
        public void ContinueTutorialClicked()
        {
            // Repeats the visibility check from Show, so a click without a previous save neither
            // hides the screen nor loads anything.
            if (string.IsNullOrEmpty(Ctx.Deps.LevelController.StartSettings.PreviousSave))
            {
                return;
            }
            Hide();
            
            var saveFile = Ctx.Deps.StorageController.GetSaveFile(Ctx.Deps.LevelController.StartSettings.PreviousSave);
            Ctx.Deps.GameController.LoadGame(saveFile);
        }
        
        public void RestartClicked()
        {
            // Hide only starts the fade-out. RestartLevel is called at once, not after the 3 s
            // sequence finishes.
            Hide();
            Ctx.Deps.GameController.RestartLevel();
        }
        
        public void DetailToggleClicked()
        {
            // The list content is refreshed through UpdateNowAsync only when it is being shown.
            // Hiding it just deactivates the object and swaps the icon.
            if (!PenalizationToggle.isOn)
            {
                PenalizationList.gameObject.SetActive(true);
                PenalizationToggleIcon.text = "\uf0d8";
                PenalizationList.UpdateNowAsync();
            }
            else
            {
                PenalizationList.gameObject.SetActive(false);
                PenalizationToggleIcon.text = "\uf0d7";
            }
        }

        public override void Hide()
        {
            // The completion callback is replaced on every call, so ShowUIBottom and base.Hide
            // run once at the end of the reused sequence.
            hideScreenSequence.OnComplete(() =>
            {
                Ctx.Deps.GameController.ShowUIBottom();
                base.Hide();
            }).Restart();
        }
    }
}
