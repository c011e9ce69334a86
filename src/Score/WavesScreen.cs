/*
 * Drives the end-of-wave modal for wave-based levels. Each of the four public entry points (win,
 * passed wave, game over tied to one train, train collision) resets the screen through InitScreen,
 * fills texts and buttons, and may move the camera. It then starts a coroutine that opens the
 * modal and plays a prebuilt DOTween show sequence. That sequence first calls
 * RefreshBenchmarkTime, which compares the player's wave time with a global, friends or personal
 * benchmark, toggles the new-record banner, rebuilds the wave-time graph and configures the
 * leaderboard list. Benchmark buttons, leaderboard clicks and override resets change the shared
 * currentBenchmarkDomain or override and re-run that refresh, and Hide plays a hide sequence that
 * restores the bottom UI and resumes the time controller before the base modal hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using DG.Tweening;
using Game.Building;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using Game.Hud.Score;
using Game.Level;
using Game.Level.Waves;
using Game.Railroad;
using Game.Steam;
using Game.Train;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using static Game.Steam.ISteamController;
using static Game.Hud.Graph<int, System.TimeSpan>;

namespace Game.Score
{
    /// <summary>
    /// Screen state lasts for one showing: every public Show method calls InitScreen first, which
    /// resets visibility, slide offsets, the shown wave, the game-over flag and the benchmark
    /// domain before the method fills them in.
    /// </summary>
    public class WavesScreen : AbstractModal
    {
        // Fade times
        private readonly float effectTime = 1f;
        /// <summary>
        /// Duration of each step of the hide sequence. The bottom fade and the joint left/right
        /// fade run one after the other, so hiding takes twice this, 1 s.
        /// </summary>
        private readonly float hideFadeTime = .5f;
        
        // Insert sequence advance/delays 
        private readonly float textSlideInBeginPosition = -200f;
        /// <summary>
        /// Wait in seconds between opening the modal and restarting the show sequence in
        /// ShowSequenceAfterBlur.
        /// </summary>
        private readonly float sequenceDelayForBlur = 1.5f;
        /// <summary>
        /// Extra wait before the modal opens on game over and collision, applied after the camera
        /// focus call has been made.
        /// </summary>
        private readonly float sequenceDelayForCameraZoom = 1f;
        /// <summary>
        /// Used twice when a station is unlocked: as the delay before the station sign is filled
        /// and as the extra wait before the modal opens, so both happen at the same moment.
        /// </summary>
        private readonly float sequenceDelayForStationUnlockZoom = 4f;

        [Header("Text")]
        public TextMeshProUGUI TitleText;

        public TextMeshProUGUI TimeLeftText;
        public TextMeshProUGUI DescriptionText;
        public TextMeshProUGUI BenchmarkTimeComparisonText;
        public TextMeshProUGUI PercentileText;
        public TextMeshProUGUI NewRecordText;
        public TextMeshProUGUI ScoreSubmissionDisabledText;
        [Space]
        public RectTransform TimeAndDescriptionRect;

        public RectTransform BenchmarkReferenceRect;

        [Header("Layout")] 
        public CanvasGroup LeftGroup;
        public CanvasGroup RightGroup;
        public CanvasGroup BottomGroup;
        
        [Header("Benchmark time")] 
        public GameObject NewRecordContent;
        public Color FasterThanBenchmarkColor;
        public Color SlowerThanBenchmarkColor;
        public GameObject ResetBenchmarkOverrideButton;

        [Header("Score")]
        public CanvasGroup ScoreGroup;
        public TextMeshProUGUI ScoreText;

        [Header("Rating")] 
        public CanvasGroup RatingGroup;

        public MapRating MapRating;

        [Header("Unlocked Items")]
        public CanvasGroup UnlockedStationGroup;
        public CanvasGroup UnlockedItemsGroup;
        public GameObject UnlockedStationItem;
        public GameObject UnlockedBuildItems;
        public StationSignUi UnlockedStationUI;
        public UnlockedItemList UnlockedBuildItemsList;

        [Header("Buttons")]
        public MultiTargetButton MainMenuButton;
        public MultiTargetButton RestartButton;
        public MultiTargetButton StartNextWaveButton;
        public MultiTargetButton LoadLastSaveButton;
        public MultiTargetButton ShowSavesButton;

        public MultiTargetToggle MuteNarrations;

        [Header("Leaderboard | Graph")]
        public CanvasGroup LeaderboardAndGraphGroup;
        public CanvasGroup GraphContentGroup;
        public CanvasGroup LeaderboardContentGroup;
        public GraphIntTimeSpan WaveBenchmarksGraph;
        public LeaderboardPanel LeaderboardList;

        [Space]
        public MultiTargetButton ShowGraphButton;
        public MultiTargetButton ShowTableButton;
        public MultiTargetButton SwitchBenchmarkGlobal;
        public MultiTargetButton SwitchBenchmarkFriends;
        public MultiTargetButton SwitchBenchmarkPersonal;

        [Header("Localisations")]
        public CachedLocalizedString LsScoreText;
        public CachedLocalizedString LsWonTitle;
        public CachedLocalizedString LsWonDescription;
        public CachedLocalizedString LsPassedTitle;
        public CachedLocalizedString LsPassedDescription;
        public CachedLocalizedString LsGameOverTitle;
        public CachedLocalizedString LsGameOverDescription;
        public CachedLocalizedString LsGameOverTrainCollisionTitle;
        public CachedLocalizedString LsGameOverTrainCollisionDescription;
        public CachedLocalizedString LsTimeLeft;
        [Space]
        public CachedLocalizedString LsNewRecord;
        public CachedLocalizedString LsFasterThan;
        public CachedLocalizedString LsEqualTo;
        public CachedLocalizedString LsSlowerThan;
        public CachedLocalizedString LsYourBestGame;
        public CachedLocalizedString LsMedian;
        public CachedLocalizedString LsOnWaveNumber;
        public CachedLocalizedString LsPercentileText;
        public CachedLocalizedString LsBenchmarkPersonal;
        public CachedLocalizedString LsBenchmarkFriends;
        public CachedLocalizedString LsWorldRecord;
        public CachedLocalizedString LsBenchmarkGraphXDescription;
        public CachedLocalizedString LsBenchmarkGraphYDescription;
        public CachedLocalizedString LsCurrentTime;
        public CachedLocalizedString LsNoRecordFound;

        /// <summary>
        /// Benchmark that the comparison text, graph series, record banner and override button
        /// refer to. It is written by SetBenchmarkReference, which also persists it in player
        /// settings, and is reset in InitScreen.
        /// </summary>
        private IWavesScore.BenchmarkDomain currentBenchmarkDomain;
        /// <summary>
        /// Set by FetchAndShowPlayerPercentile; it stays null when no leaderboard is returned.
        /// </summary>
        private Leaderboard? leaderboard;
        private string playerPercentile;
        /// <summary>
        /// Wave ordinal the modal reports on. It is -1 after InitScreen, 10 on a win, the completed
        /// wave when a wave is passed, and the current script's wave ordinal on game over. It
        /// drives the comparison text, the highlighted graph point and the seed buttons.
        /// </summary>
        private int modalShownForWave;
        /// <summary>
        /// True only on game-over and collision screens. It suppresses the per-wave time comparison
        /// and, like wave 10, allows the new-record banner.
        /// </summary>
        private bool modalShownAfterGameOver;

        /// <summary>
        /// Callback handed in by ShowWavesNext and run by NextWaveClicked before hiding; InitScreen
        /// clears it.
        /// </summary>
        private System.Action actionOnNextWaveClicked;

        private Sequence showSequence;

        private Sequence hideSequence;
        private Sequence showGraphContentSequence;
        private Sequence showLeaderboardContentSequence;

        /// <summary>
        /// The sequences are built before InitScreen runs. InitScreen also runs here so the panels
        /// start hidden and offset before any show, and the leaderboard click handler is attached
        /// once per instance.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            CreateShowSequence();
            CreateHideSequence();
            CreateLeaderboardToggleSequences();

            InitScreen();
            LeaderboardList.OnItemClick += SetBenchmarkOverride;
        }

        /// <summary>
        /// Killing the sequences triggers their OnKill handlers, which set the fields to null.
        /// </summary>
        private void OnDestroy()
        {
            showSequence?.Kill();
            hideSequence?.Kill();
            showGraphContentSequence?.Kill();
            showLeaderboardContentSequence?.Kill();
        }

        private void CreateShowSequence()
        {
            // Timeline: the prepended callback refreshes benchmark data, and the left and right
            // panels fade in over half of effectTime while texts slide to x = 0. The score fades
            // in after a 0.5 s delay, and a callback at 2 s shows the station sign. After the
            // earlier tweens, the graph view is selected and the graph/leaderboard group fades in;
            // the bottom buttons come last. Auto-kill is off so ShowSequenceAfterBlur can restart
            // the sequence on every showing.
            showSequence = DOTween.Sequence()
                .PrependCallback(() => { RefreshBenchmarkTime(); })
                .Join(LeftGroup.DOFade(1, effectTime / 2))
                .Join(RightGroup.DOFade(1, effectTime / 2))
                .Join(TitleText.rectTransform.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuint))
                .Join(TimeAndDescriptionRect.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuint).SetDelay(0.1f))
                .Join(BenchmarkReferenceRect.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuint).SetDelay(0.1f))
                .Join(ScoreGroup.DOFade(1, effectTime).SetEase(Ease.OutQuint).SetDelay(effectTime / 2))
                .Join(ScoreText.rectTransform.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuint))
                .InsertCallback(effectTime * 2, () =>
                {
                    UnlockedStationUI.Show();
                })
                .Join(UnlockedStationGroup.DOFade(1, effectTime).SetEase(Ease.OutQuint))
                .Join(UnlockedItemsGroup.DOFade(1, effectTime).SetEase(Ease.OutQuint).SetDelay(effectTime * 0.3f))
                .Join(RatingGroup.DOFade(1, effectTime).SetEase(Ease.OutQuint))
                .AppendCallback(() =>
                {
                    ShowGraph();
                })
                .Join(LeaderboardAndGraphGroup.DOFade(1, effectTime))
                .Append(BottomGroup.DOFade(1, effectTime))
                .SetAutoKill(false)
                .OnKill(() => { showSequence = null; });
        }

        private void CreateHideSequence()
        {
            // Fades the bottom buttons first, then the left and right panels together. The final
            // callback brings back the bottom UI that InitScreen hid and sets the time
            // controller's Stopped flag to false.
            hideSequence = DOTween.Sequence()
                .Append(BottomGroup.DOFade(0, hideFadeTime))
                .Append(LeftGroup.DOFade(0, hideFadeTime))
                .Join(RightGroup.DOFade(0, hideFadeTime))
                .AppendCallback(() =>
                {
                    Ctx.Deps.GameController.ShowUIBottom();
                    Ctx.Deps.GameControllers.TimeController.Stopped = false;
                })
                .SetAutoKill(false)
                .OnKill(() => { hideSequence = null; });
        }

        /// <summary>
        /// Cross-fades between graph and table. The outgoing group fades out over half of
        /// effectTime, the callback swaps which group is active, and then the incoming group fades
        /// in. ShowGraph and ShowTable restart these sequences.
        /// </summary>
        private void CreateLeaderboardToggleSequences()
        {
            showGraphContentSequence = DOTween.Sequence()
                .Join(LeaderboardContentGroup.DOFade(0, effectTime / 2))
                .AppendCallback(() =>
                {
                    LeaderboardContentGroup.gameObject.SetActive(false);
                    GraphContentGroup.gameObject.SetActive(true);
                })
                .Append(GraphContentGroup.DOFade(1, effectTime / 2))
                .SetAutoKill(false)
                .OnKill(() => { showGraphContentSequence = null; });

            showLeaderboardContentSequence = DOTween.Sequence()
                .Join(GraphContentGroup.DOFade(0, effectTime / 2))
                .AppendCallback(() =>
                {
                    GraphContentGroup.gameObject.SetActive(false);
                    LeaderboardContentGroup.gameObject.SetActive(true);
                })
                .Append(LeaderboardContentGroup.DOFade(1, effectTime / 2))
                .SetAutoKill(false)
                .OnKill(() => { showLeaderboardContentSequence = null; });
        }

        /// <summary>
        /// Returns every element to its pre-animation state: groups at alpha 0, optional content
        /// and all buttons deactivated, and texts moved to the slide-in start offsets the show
        /// sequence animates from.
        /// </summary>
        private void InitScreen()
        {
            LeftGroup.alpha = 0;
            RightGroup.alpha = 0;
            BottomGroup.alpha = 0;

            ScoreGroup.alpha = 0;
            // The score text starts at +200 (the negated offset), so it slides in from the side
            // opposite the title and description.
            ScoreText.rectTransform.anchoredPosition = new Vector2(
                -textSlideInBeginPosition,
                ScoreText.rectTransform.anchoredPosition.y);

            UnlockedStationGroup.gameObject.SetActiveWithCheck(false);
            UnlockedStationGroup.alpha = 0;
            UnlockedStationItem.SetActiveWithCheck(false);
            UnlockedBuildItems.SetActiveWithCheck(false);

            UnlockedItemsGroup.gameObject.SetActiveWithCheck(false);
            UnlockedItemsGroup.alpha = 0;

            RatingGroup.alpha = 0;
            RatingGroup.gameObject.SetActiveWithCheck(false);

            TitleText.rectTransform.anchoredPosition = new Vector2(
                textSlideInBeginPosition,
                TitleText.rectTransform.anchoredPosition.y);
            TimeAndDescriptionRect.anchoredPosition = new Vector2(
                textSlideInBeginPosition,
                TimeAndDescriptionRect.anchoredPosition.y);
            BenchmarkReferenceRect.anchoredPosition = new Vector2(
                textSlideInBeginPosition,
                BenchmarkReferenceRect.anchoredPosition.y);

            TimeLeftText.gameObject.SetActiveWithCheck(false);
            PercentileText.gameObject.SetActiveWithCheck(false);

            LeaderboardAndGraphGroup.alpha = 0;
            LeaderboardContentGroup.gameObject.SetActiveWithCheck(false);
            LeaderboardContentGroup.alpha = 0;
            GraphContentGroup.gameObject.SetActiveWithCheck(false);
            GraphContentGroup.alpha = 0;

            NewRecordContent.SetActiveWithCheck(false);
            ScoreSubmissionDisabledText.gameObject.SetActiveWithCheck(false);

            MainMenuButton.gameObject.SetActiveWithCheck(false);
            RestartButton.gameObject.SetActiveWithCheck(false);
            StartNextWaveButton.gameObject.SetActiveWithCheck(false);
            LoadLastSaveButton.gameObject.SetActiveWithCheck(false);
            ShowSavesButton.gameObject.SetActiveWithCheck(false);

            // Sets the toggle from the stored setting without triggering MuteNarrationsChanged.
            MuteNarrations.SetIsOnWithoutNotify(PlayerSettings.HasMutedRushNarrations());

            modalShownForWave = -1;
            modalShownAfterGameOver = false;
            // The initial benchmark comes from the interface controller, except that Global is
            // swapped for OwnBestGame. For example, a stored Friends stays Friends and a stored
            // Global becomes OwnBestGame; only the game-over path switches to Global afterwards.
            currentBenchmarkDomain = Ctx.Deps.InterfaceController.BestScoreDomain;
            if (currentBenchmarkDomain == IWavesScore.BenchmarkDomain.Global)
            {
                currentBenchmarkDomain = IWavesScore.BenchmarkDomain.OwnBestGame;
            }

            actionOnNextWaveClicked = null;

            // Shown again by the hide sequence's final callback or by RestartClicked.
            Ctx.Deps.GameController.HideUIBottom();
        }

        /// <summary>
        /// Win screen: shows the score, the rating and the main menu and restart buttons. It also
        /// starts the percentile lookup, which fills its text whenever that lookup completes.
        /// </summary>
        public void ShowWavesWin()
        {
            InitScreen();

            // A win is reported as wave 10, the value RefreshBenchmarkTime checks for the
            // new-record banner and the play-with-seed buttons.
            modalShownForWave = 10;
            FetchAndShowPlayerPercentile();

            TitleText.text = LsWonTitle.GetLocalizedString();
            DescriptionText.text = StringUtils.ReplaceHighlight(LsWonDescription.GetLocalizedString());

            LsScoreText.FillLocalizedString(s => { ScoreText.text = s; }, Ctx.Deps.WavesScore.Score.ToString());

            RatingGroup.gameObject.SetActive(true);
            MapRating.ShowRatingScreen();
            MainMenuButton.gameObject.SetActive(true);
            RestartButton.gameObject.SetActive(true);

            StartCoroutine(ShowSequenceAfterBlur(showSequence));
        }

        /// <summary>
        /// Screen after a passed wave. The next-wave callback is kept for NextWaveClicked,
        /// wavePlayTime fills the time text as MM:SS, and completedWave selects the benchmark wave.
        /// </summary>
        public void ShowWavesNext(System.Action nextWaveButtonAction,
            TimeSpan wavePlayTime,
            int completedWave,
            Dictionary<IBuildingItem, int> newInventoryItems = null,
            Station unlockedStation = null)
        {
            InitScreen();
            actionOnNextWaveClicked = nextWaveButtonAction;

            modalShownForWave = completedWave;
            TitleText.text = LsPassedTitle.GetLocalizedString();
            DescriptionText.text = StringUtils.ReplaceHighlight(LsPassedDescription.GetLocalizedString());

            LsScoreText.FillLocalizedString(s => { ScoreText.text = s; }, Ctx.Deps.WavesScore.Score.ToString());
            LsTimeLeft.FillLocalizedString(s => { TimeLeftText.text = StringUtils.ReplaceHighlight(s); },
                StringUtils.TimeMMSS(wavePlayTime));

            TimeLeftText.gameObject.SetActive(true);
            MainMenuButton.gameObject.SetActive(false);
            // With the "RushHourTrial" continuation flag, the benchmark comparison and the
            // leaderboard/graph group are hidden.
            if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial")
            {
                BenchmarkReferenceRect.gameObject.SetActiveWithCheck(false);
                LeaderboardAndGraphGroup.gameObject.SetActiveWithCheck(false);
            }

            StartNextWaveButton.gameObject.SetActive(true);

            // The item list is filled only when items were unlocked. The station and item groups
            // are activated only when there is something to show in them.
            if (!newInventoryItems.IsNullOrEmpty())
            {
                UnlockedBuildItemsList.UnlockedItems = newInventoryItems;
                UnlockedBuildItemsList.ShownItems = newInventoryItems.Keys.ToList();
                UnlockedItemsGroup.gameObject.SetActive(true);
                UnlockedBuildItems.SetActive(true);
            }

            // An unlocked station delays everything by 4 s. The standalone sequence fills and
            // shows the station sign at that time, and the camera focuses on the station at once.
            // After 5 s the camera widens to the tracks of stations unlocked before wave
            // completedWave + 2, and the modal opens 4 s late. The return stops the undelayed show
            // below from starting a second coroutine.
            if (unlockedStation != null)
            {
                UnlockedStationGroup.gameObject.SetActive(true);
                DOTween.Sequence().InsertCallback(sequenceDelayForStationUnlockZoom, () =>
                {
                    UnlockedStationUI.SetStation(unlockedStation);
                    UnlockedStationItem.SetActive(true);
                }).Play();
                Ctx.Deps.CameraController.FocusToStation(unlockedStation, true);

                StartCoroutine(DelayedFocusOnAllUnlockedStations(5f));
                StartCoroutine(ShowSequenceAfterBlur(showSequence, sequenceDelayForStationUnlockZoom));
                return;
            }

            StartCoroutine(ShowSequenceAfterBlur(showSequence));
        }

        /// <summary>
        /// Game-over screen tied to one train. The description gets the train's reporting number,
        /// the station of its first scheduled stop and the level's TrainEnterTimeout in minutes,
        /// whose Value assumes the level defines it. The camera focuses on that station, and the
        /// modal opens after the 1 s delay.
        /// </summary>
        public void ShowWavesGameOver(bool loadSaveInsteadOfRestart, Train.Train failedTrain)
        {
            InitScreen();
            ShowWavesGameOverInternal(loadSaveInsteadOfRestart);

            TitleText.text = LsGameOverTitle.GetLocalizedString();
            LsGameOverDescription.FillLocalizedString(s => { DescriptionText.text = StringUtils.ReplaceHighlight(s); },
                failedTrain.ReportingNumber,
                failedTrain.FirstScheduled.Station.Name,
                Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value.TotalMinutes.ToString());

            LsScoreText.FillLocalizedString(s => { ScoreText.text = s; }, Ctx.Deps.WavesScore.Score.ToString());

            Ctx.Deps.CameraController.FocusToStation(failedTrain.FirstScheduled.Station, true, false);
            StartCoroutine(ShowSequenceAfterBlur(showSequence, sequenceDelayForCameraZoom));
        }

        /// <summary>
        /// Collision game-over: the description receives both reporting numbers, and the camera
        /// follows the train looked up by the first one.
        /// </summary>
        public void ShowTrainCrashSequence(bool loadSaveInsteadOfRestart, string train1, string train2)
        {
            InitScreen();
            ShowWavesGameOverInternal(loadSaveInsteadOfRestart);

            TitleText.text = LsGameOverTrainCollisionTitle.GetLocalizedString();
            LsGameOverTrainCollisionDescription.FillLocalizedString(s => { DescriptionText.text = StringUtils.ReplaceHighlight(s); }, train1, train2);

            LsScoreText.FillLocalizedString(s => { ScoreText.text = s; }, Ctx.Deps.WavesScore.Score.ToString());

            Ctx.Deps.CameraController.FocusCameraToTrain(Ctx.Deps.TrainRepository.GetTrainByReportingNumber(train1));
            StartCoroutine(ShowSequenceAfterBlur(showSequence, sequenceDelayForCameraZoom));
        }

        /// <summary>
        /// Shared game-over setup: marks the screen as after game over, reports the current wave
        /// and shows the rating and main menu button. Depending on the flag, it offers either
        /// load-last-save plus the saves list, or restart.
        /// </summary>
        private void ShowWavesGameOverInternal(bool loadSaveInsteadOfRestart)
        {
            modalShownAfterGameOver = true;
            modalShownForWave = WavesLevel.CurrentScript.WaveOrdinal;

            RatingGroup.gameObject.SetActive(true);
            MapRating.ShowRatingScreen();

            // The benchmark comparison is hidden on every game over. Outside "RushHourTrial", the
            // domain is switched to Global and saved to player settings, replacing the domain
            // InitScreen chose.
            BenchmarkReferenceRect.gameObject.SetActiveWithCheck(false);
            if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag != "RushHourTrial")
            {
                SetBenchmarkReference(IWavesScore.BenchmarkDomain.Global);
            }
            else
            {
                LeaderboardAndGraphGroup.gameObject.SetActiveWithCheck(false);
            }

            if (loadSaveInsteadOfRestart)
            {
                LoadLastSaveButton.gameObject.SetActive(true);
                ShowSavesButton.gameObject.SetActive(true);
            }
            else
            {
                RestartButton.gameObject.SetActive(true);
            }

            MainMenuButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Order matters: wait the extra delay, open the modal, wait sequenceDelayForBlur, then
        /// restart the given sequence from its start. A win, with no extra delay, opens at once and
        /// animates after 1.5 s; a station unlock opens after 4 s and animates after 5.5 s.
        /// </summary>
        private IEnumerator ShowSequenceAfterBlur(Sequence delayedSequence, float optionalExtraDelay = 0f)
        {
            yield return new WaitForSeconds(optionalExtraDelay);
            Show();
            yield return new WaitForSeconds(sequenceDelayForBlur);
            delayedSequence.Restart();
            
            // Steam API stats might not have been ready in time, and therefore show as 0
            // Refresh them when the screen is being shown.
            LsScoreText.RefreshString();
        }

        /// <summary>
        /// Collects the track nodes of every station returned by
        /// UnlockedBeforeWave(modalShownForWave + 2) and focuses the camera on them. The field is
        /// read after the delay, so it reflects the screen state at that moment.
        /// </summary>
        private IEnumerator DelayedFocusOnAllUnlockedStations(float delay)
        {
            yield return new WaitForSeconds(delay);

            var focus = new List<Node>();
            WavesLevel.CurrentScript.UnlockedBeforeWave(modalShownForWave + 2)
                .SelectMany(unlockedStation => unlockedStation.Tracks.Values).ForEach(track => focus.Add(track));
            Ctx.Deps.CameraController.FocusCameraToObjects(focus, false);
        }

        /// <summary>
        /// Fire-and-forget lookup: gets the level's leaderboard for the start settings'
        /// discriminator and asks for entries around the user with both offsets 0. It turns the
        /// first entry's global rank and the leaderboard's entry count into a percentile string.
        /// Each missing step returns quietly and leaves the percentile text hidden.
        /// </summary>
        private async void FetchAndShowPlayerPercentile()
        {
            var discrim = Ctx.Deps.StorageController.LevelDiscriminator(
                Ctx.Deps.LevelController.StartSettings);
            leaderboard = await Ctx.Deps.SteamController.GetLeaderboard(
                Ctx.Deps.LevelController.CurrentLevel.LevelDefinition,
                discrim);
            if (leaderboard == null) return;

            var playerEntry =
                await Ctx.Deps.SteamController.FetchRushHourGlobalLeaderboardAroundUser(leaderboard.Value, 0, 0);
            if (playerEntry == null || playerEntry.Count == 0) return;
            var firstEntry = playerEntry.FirstOrDefault();
            if (firstEntry == null) return;

            // The text is shown only when the formatted percentile is non-null and not "0 %".
            playerPercentile = StringUtils.Percentile(firstEntry.GlobalRank, leaderboard.Value.EntryCount);
            if (playerPercentile != null && playerPercentile != "0 %")
            {
                LsPercentileText.FillLocalizedString(s => { PercentileText.text = StringUtils.ReplaceHighlight(s); },
                    playerPercentile);
                PercentileText.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Rebuilds everything that depends on currentBenchmarkDomain: button highlights, the time
        /// comparison, the record banner, the graph and the override reset button. The show
        /// sequence calls it with reconfigureLeaderboard true. Benchmark switches and overrides
        /// pass false, so the leaderboard list keeps its level setup.
        /// </summary>
        private async void RefreshBenchmarkTime(bool reconfigureLeaderboard = true)
        {
            // The notice is visible exactly when leaderboard submission is disabled.
            ScoreSubmissionDisabledText.gameObject.SetActive(!PlayerSettings.GetLeaderboardSubmissionEnabled());

            SwitchBenchmarkGlobal.ClearHighlight();
            SwitchBenchmarkFriends.ClearHighlight();
            SwitchBenchmarkPersonal.ClearHighlight();

            // Computed before the branches because the graph below uses it as the benchmark series
            // name, on game over as well.
            string benchmarkPlayer = Ctx.Deps.WavesScore.BenchmarkLabel(currentBenchmarkDomain);
            switch (currentBenchmarkDomain)
            {
                case IWavesScore.BenchmarkDomain.Global:
                    SwitchBenchmarkGlobal.Highlight();
                    break;
                case IWavesScore.BenchmarkDomain.Friends:
                    SwitchBenchmarkFriends.Highlight();
                    break;
                case IWavesScore.BenchmarkDomain.OwnBestGame:
                    SwitchBenchmarkPersonal.Highlight();
                    break;
            }

            // The per-wave comparison is built only outside game over; on game over the benchmark
            // rect is hidden and the text is left unchanged.
            if (!modalShownAfterGameOver)
            {
                // Personal benchmarks use the Steam name. Other domains use the record holder's
                // name, falling back to the Steam name when no holder is returned.
                string benchmarkPlayerName = currentBenchmarkDomain != IWavesScore.BenchmarkDomain.OwnBestGame
                    ? Ctx.Deps.WavesScore.GetBenchmarkScoreHolder(currentBenchmarkDomain) ?? SteamClient.Name
                    : SteamClient.Name;

                // Label choice: a Global benchmark without an override is called the median. A
                // holder name equal to the player's Steam name becomes the your-best-game text,
                // and any other holder is shown by name.
                string benchmarkName =
                    currentBenchmarkDomain == IWavesScore.BenchmarkDomain.Global &&
                    !Ctx.Deps.WavesScore.IsBenchmarkOverriden(currentBenchmarkDomain)
                        ? LsMedian.GetLocalizedString()
                        : benchmarkPlayerName == SteamClient.Name
                            ? LsYourBestGame.GetLocalizedString()
                            : benchmarkPlayerName;

                LsOnWaveNumber.Arguments = new object[] {modalShownForWave};
                string onWaveNumber = LsOnWaveNumber.GetLocalizedString();

                TimeSpan? benchmarkReference =
                    Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(currentBenchmarkDomain, modalShownForWave);
                // Value assumes the current game has recorded a duration for the shown wave.
                TimeSpan playerTime =
                    Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(IWavesScore.BenchmarkDomain.CurrentGame,
                        modalShownForWave)!.Value;
                // Both times are compared in whole seconds, because each drops its millisecond
                // component before the subtraction. For example, player 1:05.700 and benchmark
                // 1:03.200 give 65 s - 63 s = +2 s (slower), while player 1:03.900 and benchmark
                // 1:03.100 give 0 (equal).
                TimeSpan wholeSecondsField = playerTime - TimeSpan.FromMilliseconds(playerTime.Milliseconds);
                TimeSpan msField =
                    TimeSpan.FromMilliseconds((benchmarkReference ?? TimeSpan.Zero).Milliseconds);
                // With no benchmark the difference is -playerTime, but that case shows the
                // no-record text and never reads it.
                TimeSpan difference = benchmarkReference == null
                    ? -playerTime
                    : wholeSecondsField.Subtract((benchmarkReference ?? TimeSpan.Zero) - msField);
                if (benchmarkReference == null)
                {
                    BenchmarkTimeComparisonText.text = LsNoRecordFound.GetLocalizedString();
                }
                else
                {
                    // The label reads "[name] (MM:SS) " followed by the localized wave text.
                    string benchmarkLabel =
                        "[" + benchmarkName + "] (" + StringUtils.TimeMMSS(benchmarkReference.Value) + ") " +
                        onWaveNumber;
                    // A positive difference means the player was slower. It is shown as the MM:SS
                    // difference inside a TextMeshPro color tag using SlowerThanBenchmarkColor.
                    if (difference > TimeSpan.Zero)
                    {
                        string benchmarkTime = "<color=#" + ColorUtility.ToHtmlStringRGB(SlowerThanBenchmarkColor) +
                                               ">" +
                                               StringUtils.TimeMMSS(difference) + "</color> " +
                                               LsSlowerThan.GetLocalizedString();

                        BenchmarkTimeComparisonText.text = StringUtils.ReplaceHighlight(
                            benchmarkTime + " " + benchmarkLabel);
                    }
                    else if (difference == TimeSpan.Zero)
                    {
                        string benchmarkTime = LsEqualTo.GetLocalizedString();
                        BenchmarkTimeComparisonText.text = StringUtils.ReplaceHighlight(
                            benchmarkTime + " " + benchmarkLabel);
                    }
                    else
                    {
                        // A negative difference means faster; it is negated so the displayed MM:SS
                        // is positive.
                        string benchmarkTime = "<color=#" + ColorUtility.ToHtmlStringRGB(FasterThanBenchmarkColor) +
                                               ">" +
                                               StringUtils.TimeMMSS(difference.Negate()) + "</color> " +
                                               LsFasterThan.GetLocalizedString();
                        BenchmarkTimeComparisonText.text = StringUtils.ReplaceHighlight(
                            benchmarkTime + " " + benchmarkLabel);
                    }
                }
            }

            // The new-record banner needs a win (wave 10) or game over, enabled submission, and a
            // record reported for the current domain. Otherwise the banner is deactivated, so one
            // from an earlier refresh does not remain.
            if ((modalShownForWave == 10 || modalShownAfterGameOver) &&
                PlayerSettings.GetLeaderboardSubmissionEnabled() &&
                Ctx.Deps.WavesScore.RecordCreated(currentBenchmarkDomain))
            {
                // The switch covers only the three domains the benchmark buttons select.
                string scoreType = currentBenchmarkDomain switch
                {
                    IWavesScore.BenchmarkDomain.OwnBestGame => LsBenchmarkPersonal.GetLocalizedString(),
                    IWavesScore.BenchmarkDomain.Friends => LsBenchmarkFriends.GetLocalizedString(),
                    IWavesScore.BenchmarkDomain.Global => LsWorldRecord.GetLocalizedString()
                };
                LsNewRecord.FillLocalizedString(
                    s => { NewRecordText.text = StringUtils.ReplaceHighlight(s); },
                    scoreType);
                NewRecordContent.SetActive(true);
            }
            else
            {
                NewRecordContent.SetActive(false);
            }

            // Both series have one point per wave from 1 to 10; waves without a recorded duration
            // are plotted as zero.
            List<Tuple<int, TimeSpan>> currentTimes = new List<Tuple<int, TimeSpan>>();
            List<Tuple<int, TimeSpan>> benchmarkTimes = new List<Tuple<int, TimeSpan>>();
            for (int i = 1; i <= 10; i++)
            {
                currentTimes.Add(new Tuple<int, TimeSpan>(
                    i,
                    Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(IWavesScore.BenchmarkDomain.CurrentGame, i) ??
                    TimeSpan.Zero));
                benchmarkTimes.Add(new Tuple<int, TimeSpan>(
                    i,
                    Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(currentBenchmarkDomain, i) ?? TimeSpan.Zero));
            }

            // Series: the current game in the secondary UI color, and the benchmark, named by
            // BenchmarkLabel, in orange.
            Dictionary<DatasetMetaData, List<Tuple<int, TimeSpan>>> dataset = new()
            {
                {new DatasetMetaData(LsCurrentTime.GetLocalizedString(), Ctx.Deps.Colors.UiSecondaryColor), currentTimes},
                {new DatasetMetaData(benchmarkPlayer, Ctx.Deps.Colors.UiOrange), benchmarkTimes}
            };

            StartCoroutine(DrawGraphAsync(dataset));

            // Only a full refresh points the leaderboard at the current level, discriminator and
            // contest participation. It also resets the leaderboard's wave filter to -1 and
            // enables the play-with-seed buttons on the win screen only.
            if (reconfigureLeaderboard)
            {
                LeaderboardList.SetLevel(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition,
                    Ctx.Deps.StorageController.LevelDiscriminator(Ctx.Deps.LevelController.StartSettings),
                    Ctx.Deps.LevelController.StartSettings.ContestParticipation);
                LeaderboardList.ShownWave = -1;
                LeaderboardList.ShowPlayWithSeedButtons = modalShownForWave == 10;
            }

            // The reset button is shown only for a Global benchmark that has an override.
            ResetBenchmarkOverrideButton.SetActiveWithCheck(
                currentBenchmarkDomain == IWavesScore.BenchmarkDomain.Global &&
                Ctx.Deps.WavesScore.IsBenchmarkOverriden(currentBenchmarkDomain));
        }

        /// <summary>
        /// Waits two frames, then draws waves 0 to 10 on x and 0:00 to 1:00 on y with mm:ss labels.
        /// The highlighted point index is modalShownForWave - 1, so wave 10 highlights index 9.
        /// </summary>
        private IEnumerator DrawGraphAsync(Dictionary<DatasetMetaData, List<Tuple<int, TimeSpan>>> dataset)
        {
            yield return null;
            yield return null;
            
            WaveBenchmarksGraph.ShowGraph(
                dataset,
                GraphVisualType.horizontalLineGraph,
                0, 10,
                new TimeSpan(0, 0, 0), new TimeSpan(0, 0, 1, 0),
                _x => $"{_x}",
                _y => $"{_y:mm\\:ss}",
                LsBenchmarkGraphXDescription.GetLocalizedString(), LsBenchmarkGraphYDescription.GetLocalizedString(),
                maxVisibleValues: 10
            );
            WaveBenchmarksGraph.HighlightDataPoint(modalShownForWave - 1);
        }

        /// <summary>
        /// Persists the choice in player settings as well as in the field. It does not refresh the
        /// display, so callers run RefreshBenchmarkTime themselves.
        /// </summary>
        private void SetBenchmarkReference(IWavesScore.BenchmarkDomain newBenchmarkDomainReference)
        {
            currentBenchmarkDomain = newBenchmarkDomainReference;

            PlayerSettings.SetBenchmarkReference(newBenchmarkDomainReference);
        }

        /// <summary>
        /// Completing a running show sequence first puts every tweened element at its final value
        /// before the hide fades start.
        /// </summary>
        public override void Hide()
        {
            if (showSequence.IsPlaying()) showSequence.Complete();
            UnlockedStationUI.Hide();
            // The completion callback is replaced on every call, so base.Hide runs once per hide.
            hideSequence.OnComplete(() => { base.Hide(); }).Restart();
        }

        /// <summary>
        /// Benchmark switch handlers update and persist the domain, then refresh without
        /// reconfiguring the leaderboard.
        /// </summary>
        public void SetWorldBenchmark()
        {
            SetBenchmarkReference(IWavesScore.BenchmarkDomain.Global);
            RefreshBenchmarkTime(false);
        }

        public void SetFriendsBenchmark()
        {
            SetBenchmarkReference(IWavesScore.BenchmarkDomain.Friends);
            RefreshBenchmarkTime(false);
        }

        public void SetPersonalBenchmark()
        {
            SetBenchmarkReference(IWavesScore.BenchmarkDomain.OwnBestGame);
            RefreshBenchmarkTime(false);
        }

        /// <summary>
        /// Also attached to the leaderboard's item click in Awake. The override is stored for the
        /// current domain, and ResetBenchmarkOverride clears it by passing null.
        /// </summary>
        public void SetBenchmarkOverride(RushHourLeaderboardEntry leaderboardEntry)
        {
            Ctx.Deps.WavesScore.SetBenchmarkOverride(currentBenchmarkDomain, leaderboardEntry);
            RefreshBenchmarkTime(false);
        }

        public void ResetBenchmarkOverride()
        {
            Ctx.Deps.WavesScore.SetBenchmarkOverride(currentBenchmarkDomain, null);
            RefreshBenchmarkTime(false);
        }

        /// <summary>
        /// DOComplete on both groups ends any fade running on them, so the restarted sequence
        /// starts from settled alphas. The button swap leaves only the other view's button visible.
        /// </summary>
        public void ShowTable()
        {
            GraphContentGroup.DOComplete();
            LeaderboardContentGroup.DOComplete();
            ShowTableButton.gameObject.SetActive(false);
            ShowGraphButton.gameObject.SetActive(true);
            showLeaderboardContentSequence.Restart();
        }

        /// <summary>
        /// The show sequence calls this as well, so every showing starts on the graph view.
        /// </summary>
        public void ShowGraph()
        {
            GraphContentGroup.DOComplete();
            LeaderboardContentGroup.DOComplete();
            ShowTableButton.gameObject.SetActive(true);
            ShowGraphButton.gameObject.SetActive(false);
            showGraphContentSequence.Restart();
        }

        public void MainMenuClicked()
        {
            Ctx.Deps.GameController.MainMenu();
        }

        /// <summary>
        /// Restores the bottom UI directly, since this path does not run the hide sequence.
        /// </summary>
        public void RestartClicked()
        {
            Ctx.Deps.GameController.RestartLevel();
            Ctx.Deps.GameController.ShowUIBottom();
        }

        /// <summary>
        /// Runs the stored callback before the hide animation starts.
        /// </summary>
        public void NextWaveClicked()
        {
            actionOnNextWaveClicked();
            Hide();
        }

        public void LoadLastSaveClicked()
        {
            Ctx.Deps.GameController.LoadLastSave();
        }

        public void ShowSavesClicked()
        {
            Ctx.Deps.GameController.ShowSaves();
        }

        /// <summary>
        /// Writes the toggle's current value to the stored narration setting.
        /// </summary>
        public void MuteNarrationsChanged()
        {
            PlayerSettings.SetMuteRushNarrations(MuteNarrations.isOn);
        }
    }
}
