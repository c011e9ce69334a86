/*
 * Shows one level row in a main-menu list and turns its buttons into starting, loading, editing,
 * deleting or leaderboard actions. SetItem binds a LevelDefinition and then sets the buttons,
 * score, property labels, save state and screenshot. The save and screenshot work runs in
 * coroutines a frame or more later, and the Rush Hour rank waits on a leaderboard task. Because a
 * row can be rebound to another level while these wait, the coroutines check Item again before
 * writing to the UI. A reusable DOTween sequence slides an actions strip in on hover and back out
 * on exit. LastSaveToLoad, set by the save check, decides whether Clicked loads a save or starts a
 * new game.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using DG.Tweening;
using Game.Context;
using Game.Controller;
using Game.Hud.Elements;
using Game.Hud.LeftPanel;
using Game.Hud.Modals;
using Game.Level;
using Game.Steam;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.MainMenu
{
    public class LevelListItem : AbstractListPanelItem<LevelDefinition>, IPointerEnterHandler, IPointerExitHandler
    {
        public TextMeshProUGUI Name;

        [Header("Additional actions")]
        public bool AdditionalActionsEnabled = true;

        public RectTransform NameRect;
        public Tooltip NameTooltip;

        /// <summary>
        /// Anchored Y of the actions strip when it is hidden. SetItem snaps the strip back here, so
        /// a rebound row always starts collapsed.
        /// </summary>
        private int additionalActionsHiddenPosition = -100;

        public MultiTargetButton MainButton;
        public Tooltip ItemTooltip;

        public ImageView ImageView;
        public LevelList LevelList;

        public RectTransform AdditionalActionsRect;
        public GameObject DeleteConfirmationContent;

        /// <summary>
        /// The name label sits at Y 25 while the row is collapsed and moves to Y 125 while the
        /// actions strip is shown, which makes room for the strip.
        /// </summary>
        private float levelNameBeginPosition = 25f;
        private float levelNameEndPosition = 125f;

        private float animationTime = .2f;

        /// <summary>
        /// Shared start settings panel: its editing flag freezes the hover animation, and its seed
        /// field feeds the public StartNewClicked.
        /// </summary>
        public MapStartSettingsPanel MapStartSettings;

        [Space]
        public MultiTargetButton PlayButton;
        public MultiTargetButton ShowSavesButton;
        public MultiTargetButton LeaderboardButton;
        public MultiTargetButton EditButton;
        public MultiTargetButton DeleteButton;

        [Header("Score")]
        public GameObject ScoreHolder;
        public TextMeshProUGUI Score;
        public GameObject LeaderboardIcon;
        public TextMeshProUGUI Rank;
        public Tooltip RankTooltip;
        public TextMeshProUGUI Percentile;
        public Tooltip PercentileTooltip;

        [Header("Under content")]
        public TextMeshProUGUI DifficultyText;

        public GameObject Time;
        public TextMeshProUGUI TimeText;
        public GameObject Trains;
        public TextMeshProUGUI TrainsText;
        public GameObject Stations;
        public TextMeshProUGUI StationsText;
        public TextMeshProUGUI CategoryText;

        [Header("Localisations")]
        public CachedLocalizedString LsLoadLastSave;

        public CachedLocalizedString LsStartNewGame;
        public CachedLocalizedString LsCategoryEndless;
        public CachedLocalizedString LsCategoryRushHour;
        public CachedLocalizedString LsCategoryTimetable;
        public CachedLocalizedString LsCategoryTutorial;

        /// <summary>
        /// Set once in Awake from whether a ContestLevelItem component is present. Contest rows
        /// skip the stored score, the screenshot, edit and delete, and starting a new game from
        /// Clicked.
        /// </summary>
        private bool isContestItem;
        /// <summary>
        /// True when a last save exists and is newer than the last finish, and Clicked then loads
        /// that save. For save-capable items it is written a frame after SetItem; for other items
        /// UpdateSave sets it to false at once.
        /// </summary>
        public bool LastSaveToLoad { get; private set; }

        /// <summary>
        /// Passed with Item to every storage, score and leaderboard lookup. SetItem resets it to
        /// null before those lookups run.
        /// </summary>
        public string Discriminator { get; set; }

        private int additionalActionsVisablePosition;

        /// <summary>
        /// When true, the save check loads and shows a screenshot after binding. When false,
        /// SetItem shows whatever texture is already on Item.Screenshot.
        /// </summary>
        public bool UpdateScreenshotOnItemChange = true;

        /// <summary>
        /// Built once in Awake with auto-kill off, so hover can replay and reverse it. It becomes
        /// null once killed, and the null-conditional calls below allow for that.
        /// </summary>
        private Sequence showAdditionalActionsSequence;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Paired with OnDisable, so a disabled row stops reacting to deleted saves and
            // language changes.
            Deps.EventManager.StartListening(Deps.EventManager.SaveDeleted, SaveDeleted);
            Deps.EventManager.LocalizationChanged += UpdateLocalizedTexts;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.StopListening(Deps.EventManager.SaveDeleted, SaveDeleted);
            Deps.EventManager.LocalizationChanged -= UpdateLocalizedTexts;
        }

        protected override void Awake()
        {
            base.Awake();
            isContestItem = GetComponent<ContestLevelItem>() != null;

            // The strip starts inactive. The sequence's OnPlay and OnRewind callbacks switch it on
            // while it is shown and off once it has been reversed to the start.
            AdditionalActionsRect.gameObject.SetActiveWithCheck(false);
            // Both tweens are joined, so the strip and the name move together over 0.2 with the
            // same easing. The strip's target is additionalActionsVisablePosition as it reads when
            // Awake runs.
            showAdditionalActionsSequence = DOTween.Sequence()
                .OnPlay(() => { AdditionalActionsRect.gameObject.SetActiveWithCheck(true); })
                .OnRewind(() => { AdditionalActionsRect.gameObject.SetActiveWithCheck(false); })
                .Join(AdditionalActionsRect.DOAnchorPosY(additionalActionsVisablePosition, animationTime).SetEase(Ease.InOutSine))
                .Join(DOTween.To(() => NameRect.anchoredPosition.y,
                        value => NameRect.anchoredPosition = new Vector3(NameRect.anchoredPosition.x, value, 0),
                        levelNameEndPosition,
                        animationTime)
                    .SetEase(Ease.InOutSine))
                .SetAutoKill(false)
                .OnKill(delegate { showAdditionalActionsSequence = null; });
        }

        private void OnDestroy()
        {
            // With auto-kill off, the sequence is not released on its own, so the row kills it
            // when destroyed.
            showAdditionalActionsSequence?.Kill();
        }

        private void SaveDeleted(object[] args)
        {
            // args[0] is the uuid of the level whose save was deleted. Only the matching row
            // checks its last save and tooltip again.
            string uuid = (string)args[0];
            if (Item == null || string.IsNullOrEmpty(uuid) || Item.Uuid != uuid)
            {
                return;
            }
            UpdateSave();
        }

        public override void SetItem(LevelDefinition item, bool even)
        {
            base.SetItem(item, even);
            // Clears any highlight left from the level this row showed before.
            MainButton.ClearHighlight();
            Name.text = item.Name;
            Discriminator = null;
            ShowRelevantButtons();

            // Contest rows skip the stored-score lookup and leave the score holder as it is.
            if (!isContestItem)
            {
                RefreshScore();
            }

            UpdateProperties();
            UpdateSave();

            // With automatic screenshots off, the texture already on Item is shown at once instead
            // of being loaded by the save coroutine.
            if (!UpdateScreenshotOnItemChange)
            {
                RefreshScreenshot();
            }

            CategoryText.color = Colors.DefaultColor;
            // Tutorial rows use the tutorial label both as the category and as the name, in the
            // highlight colour, in place of the level's own name.
            if (item.Storage == Level.Storage.Tutorial)
            {
                LsCategoryTutorial.FillLocalizedString(s => { CategoryText.text = s; });
                LsCategoryTutorial.FillLocalizedString(s => { Name.text = s; });
                CategoryText.color = Colors.UiHighlightColor;
            }
            else
            {
                switch (item.ScoringModel)
                {
                    case ScoringModel.Economy:
                        LsCategoryEndless.FillLocalizedString(s => { CategoryText.text = s; });
                        break;
                    case ScoringModel.Score:
                        LsCategoryTimetable.FillLocalizedString(s => { CategoryText.text = s; });
                        break;
                    case ScoringModel.RushHour:
                        LsCategoryRushHour.FillLocalizedString(s => { CategoryText.text = s; });
                        break;
                }
            }

            // Names wider than 500 preferred units get a tooltip with the full text. For example,
            // a name measuring 620 turns it on and one at 480 turns it off, so a tooltip from the
            // previous item does not stay behind.
            if (Name.preferredWidth > 500)
            {
                NameTooltip.Text = Name.text;
                NameTooltip.enabled = true;
            }
            else
            {
                NameTooltip.enabled = false;
            }

            // Snaps the strip and the name to the collapsed layout without animating, since the
            // row may have been expanded for an earlier item.
            AdditionalActionsRect.anchoredPosition = new Vector3(AdditionalActionsRect.anchoredPosition.x, additionalActionsHiddenPosition, 0);
            NameRect.anchoredPosition = new Vector3(NameRect.anchoredPosition.x, levelNameBeginPosition, 0);
            // Closes any open delete confirmation and applies the normal button visibility again.
            DeleteNoClicked();
        }

        /// <summary>
        /// Reads the locally stored score, where -1 means none and hides the holder. Items that are
        /// not Rush Hour show the score with rank info hidden. Rush Hour items show it at once and
        /// then start a leaderboard fetch that can replace it with the online score and rank.
        /// </summary>
        public void RefreshScore()
        {
            var storedScore = Deps.StorageController.GetScore(Item, Discriminator);

            var showScore = storedScore != -1;
            ScoreHolder.gameObject.SetActive(showScore);
            if (!showScore)
            {
                return;
            }

            DisplayScore(storedScore);
            
            if (Item.ScoringModel != ScoringModel.RushHour)
            {
                HideRankInfo();
                return;
            }

            // The coroutine runs on this row's GameObject, so deactivating the row stops the fetch
            // handling.
            StartCoroutine(RefreshRushHourScoreAsync());
        }

        private IEnumerator RefreshRushHourScoreAsync()
        {
            // Records the bound item and discriminator so a result that arrives after the row was
            // rebound can be discarded.
            var requestedItem = Item;
            var requestedDiscriminator = Discriminator;
            Task<ISteamController.RushHourLeaderboardEntry> fetchedRecord = Deps.WavesScore.FetchOwnScore(Item, Discriminator);
            // Waits until the task is done or the 20f timeout passes. A timed-out, faulted,
            // cancelled or null result hides the rank info and keeps the local score.
            yield return new WaitUntilWithTimeout(() => fetchedRecord.IsCompleted, 20f);

            // The row may have been bound to another level meanwhile; its own refresh owns the
            // score then.
            if (!ReferenceEquals(Item, requestedItem) || Discriminator != requestedDiscriminator)
            {
                yield break;
            }

            if (!fetchedRecord.IsCompleted || fetchedRecord.IsFaulted || fetchedRecord.IsCanceled || fetchedRecord.Result == null)
            {
                HideRankInfo();
                yield break;
            }

            DisplayScore(fetchedRecord.Result.Score);

            LeaderboardIcon.gameObject.SetActive(true);
            // Small boards and top-ten places show the exact rank: rank 3 of 50 reads "#3 / 50".
            // Rank 150 of 2000 fails both tests and shows a percentile instead, each with its
            // matching tooltip.
            if (fetchedRecord.Result.GlobalRank < 10 || fetchedRecord.Result.TotalCount < 100)
            {
                Rank.text = $"#{fetchedRecord.Result.GlobalRank} / {fetchedRecord.Result.TotalCount}";
                Percentile.gameObject.SetActiveWithCheck(false);
                PercentileTooltip.enabled = false;
                Rank.gameObject.SetActiveWithCheck(true);
                RankTooltip.enabled = true;
            }
            else
            {
                Percentile.text = fetchedRecord.Result.GlobalRank.Percentile(fetchedRecord.Result.TotalCount);
                Percentile.gameObject.SetActiveWithCheck(true);
                PercentileTooltip.enabled = true;
                Rank.gameObject.SetActiveWithCheck(false);
                RankTooltip.enabled = false;
            }
        }

        private void DisplayScore(int score)
        {
            // Economy scores are shown as a percentage of the item's PerfectScore; the other
            // models use the plain score format.
            Score.text = Item.ScoringModel == ScoringModel.Economy
                ? score.PercentCeiling100(Item.PerfectScore)
                : score.Score();
        }

        private void HideRankInfo()
        {
            // The score text stays visible; only the leaderboard icon, rank and percentile are
            // hidden.
            LeaderboardIcon.gameObject.SetActiveWithCheck(false);
            Percentile.gameObject.SetActiveWithCheck(false);
            Rank.gameObject.SetActiveWithCheck(false);
        }

        private void ShowRelevantButtons()
        {
            // Play is shown for every item. Edit needs an editable level on a non-contest row.
            // Delete needs an editable or Steam-stored level on a non-contest row. Leaderboard
            // appears only for Rush Hour.
            PlayButton.gameObject.SetActive(true);
            ShowSavesButton.gameObject.SetActive(Item.SaveLoadPossible);
            EditButton.gameObject.SetActive(Item.Editable && !isContestItem);
            DeleteButton.gameObject.SetActive((Item.Editable || Item.Storage == Level.Storage.Steam) && !isContestItem);
            LeaderboardButton.gameObject.SetActive(Item.ScoringModel == ScoringModel.RushHour);
        }

        private void UpdateLocalizedTexts()
        {
            // Runs on a language change: refills the difficulty text, and the duration text for
            // Economy items that have a total time.
            Deps.LocalizationController.GetMapDifficultyLocalizedString(Item.Difficulty).FillLocalizedString(s => { DifficultyText.text = s; });
            if (Item.ScoringModel == ScoringModel.Economy && Item.TotalTime != null)
            {
                Deps.LocalizationController.LocalizeDuration24Limit(s => { TimeText.text = s; }, Item.TotalTime.GetValueOrDefault());
            }
        }

        private void UpdateProperties()
        {
            Deps.LocalizationController.GetMapDifficultyLocalizedString(Item.Difficulty).FillLocalizedString(s => { DifficultyText.text = s; });

            // Economy items show the time when it is set and the train count when it is positive,
            // and hide stations. Other models show only the station count, and only when it is
            // positive.
            if (Item.ScoringModel == ScoringModel.Economy)
            {
                Stations.gameObject.SetActiveWithCheck(false);

                Time.gameObject.SetActiveWithCheck(Item.TotalTime != null);
                if (Item.TotalTime != null)
                {
                    Deps.LocalizationController.LocalizeDuration24Limit(s => { TimeText.text = s; }, Item.TotalTime.GetValueOrDefault());
                }

                Trains.gameObject.SetActiveWithCheck(Item.Trains > 0);
                TrainsText.text = Item.Trains.ToString();
            }
            else
            {
                Time.gameObject.SetActiveWithCheck(false);
                Trains.gameObject.SetActiveWithCheck(false);
                Stations.gameObject.SetActiveWithCheck(Item.Stations > 0);
                StationsText.text = Item.Stations.ToString();
            }
        }

        private void UpdateSave()
        {
            // Save-capable items check storage a frame later. Other items go straight to the
            // new-game tooltip.
            if (Item.SaveLoadPossible)
            {
                StartCoroutine(UpdateUIByLastSaveExistence());
            }
            else
            {
                StartCoroutine(UpdateUIWithoutLastSave());
                LastSaveToLoad = false;
            }
        }

        private IEnumerator UpdateUIByLastSaveExistence()
        {
            // Waits one frame before reading storage.
            yield return null;

            var lastSave = Deps.StorageController.LastSave(Item, Discriminator);
            var lastFinished = Ctx.Deps.StorageController.GetLastFinished(Item, Discriminator);
            // A save counts only if no finish is recorded or the last finish is earlier than the
            // save's write time. A save written after the most recent finish can be loaded; one
            // written before it cannot.
            LastSaveToLoad = lastSave != null && (lastFinished == null || lastFinished < lastSave.LastWriteTime);
            if (LastSaveToLoad)
            {
                LsLoadLastSave.FillLocalizedString(s => { ItemTooltip.Text = $"{s} ({lastSave!.LastWriteTime})"; });
            }
            else
            {
                LsStartNewGame.FillLocalizedString(s => { ItemTooltip.Text = s; });
            }

            if (UpdateScreenshotOnItemChange)
            {
                // The save's screenshot is used only when that save will be loaded; otherwise the
                // level's own screenshot is used.
                yield return UpdateScreenshot(LastSaveToLoad ? lastSave : null);
            }
        }

        private IEnumerator UpdateUIWithoutLastSave()
        {
            LsStartNewGame.FillLocalizedString(s => { ItemTooltip.Text = s; });

            if (UpdateScreenshotOnItemChange)
            {
                yield return UpdateScreenshot();
            }
        }

        private IEnumerator UpdateScreenshot(Level.StorageController.SaveFile lastSave = null)
        {
            var requestedItem = Item;
            // After the wait the row may hold another level. In that case this earlier request
            // stops without loading anything.
            yield return FrameUtils.WaitForOwnFrame();
            if (!ReferenceEquals(Item, requestedItem))
            {
                yield break;
            }
            LoadScreenshot(Item, lastSave);
            RefreshScreenshot();
        }

        public void RefreshScreenshot()
        {
            // Contest rows leave the image alone. Other rows push Item.Screenshot into the image
            // view and refresh it.
            if (isContestItem) return;
            ImageView.Image.texture = Item.Screenshot;
            ImageView.Refresh();
        }

        /// <summary>
        /// Prefers the save's screenshot and copies it onto the item. If there is no save, or the
        /// save has no screenshot, the storage controller loads the level's own screenshot.
        /// </summary>
        public void LoadScreenshot(LevelDefinition item, Level.StorageController.SaveFile lastSave = null)
        {
            if (lastSave != null)
            {
                lastSave = Deps.StorageController.LoadScreenshot(lastSave);

                if (lastSave.Screenshot != null)
                {
                    item.Screenshot = lastSave.Screenshot;
                    return;
                }
            }

            Deps.StorageController.LoadScreenshot(item);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The strip opens only when actions are enabled, the level is not a tutorial, no
            // delete confirmation is open and the start settings are not being edited.
            if (!AdditionalActionsEnabled) return;
            if (Item.Storage == Level.Storage.Tutorial) return;
            if (DeleteConfirmationContent.activeSelf)
            {
                return;
            }

            if (MapStartSettings.editing)
                return;
            // Complete followed by Restart replays the slide from the collapsed start, even if a
            // reverse from an earlier exit was still running.
            showAdditionalActionsSequence?.Complete();
            showAdditionalActionsSequence?.Restart();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit is ignored while a delete is being confirmed or settings are being edited, so
            // the strip stays open for those controls.
            if (DeleteConfirmationContent.activeSelf || MapStartSettings.editing)
            {
                return;
            }

            // Reversing back to the start fires OnRewind, which deactivates the strip.
            showAdditionalActionsSequence?.PlayBackwards();
        }

        public void OnPointerEnterPlay()
        {
            // Hover over the play button is passed to the start settings panel only when that
            // panel applies to this item and the row is not a contest row.
            if (!MapStartSettings.IsRelevant(Item)) return;
            if (isContestItem) return;
            MapStartSettings.OnPlayMouseEntered();
        }

        public void OnPointerExitPlay()
        {
            if (isContestItem) return;
            MapStartSettings.OnPlayMouseExited();
        }

        #region Button click events

        private void StartNewClicked(LevelDefinition item, string seed = null)
        {
            // A seed builds map settings that use it as the random generator seed; no seed uses
            // DefaultSettings. Analytics records whether this was the current map or another one.
            IMapSettings mapSettings = seed != null
                ? new MapStartSettings.MapSettingsBuilder()
                    .RandomGeneratorSeed(seed)
                    .Build()
                : new DefaultSettings();

            Deps.AnalyticsController.SendFirstActionAfterStart(IsCurrentMap() ? AnalyticsController.FirstActionAfterStart.NewCurrent : AnalyticsController.FirstActionAfterStart.NewOther);
            SceneController.Get().StartNewGame(item, mapSettings);
        }

        private bool IsCurrentMap()
        {
            // The current map is the first row of the Play Now list.
            return transform.GetSiblingIndex() == 0 && LevelList.DisplayedCategory == LevelCategory.PlayNow;
        }

        private void LoadLastSaveClicked(LevelDefinition item)
        {
            // Reads the last save again at click time; if it no longer exists, the click does
            // nothing.
            Level.StorageController.SaveFile save = Deps.StorageController.LastSave(item, Discriminator);
            if (save == null) return;
            Deps.AnalyticsController.SendFirstActionAfterStart(IsCurrentMap() ? AnalyticsController.FirstActionAfterStart.LoadCurrent : AnalyticsController.FirstActionAfterStart.LoadOther);
            SceneController.Get().LoadSavedGame(save);
        }

        public void Clicked()
        {
            // A contest row with no loadable save ignores the click.
            if (LastSaveToLoad)
            {
                LoadLastSaveClicked(Item);
            }
            else if (!isContestItem)
            {
                StartNewClicked(Item);
            }
        }

        public void StartNewClicked()
        {
            // Reads the seed typed into the start settings panel. An empty field becomes null, so
            // default settings are used.
            string seed = MapStartSettings.RandomGeneratorSeed.text;
            if (String.IsNullOrEmpty(seed))
            {
                seed = null;
            }

            StartNewClicked(Item, seed);
        }

        public void ShowSavesClicked()
        {
            Deps.AnalyticsController.SendFirstActionAfterStart(AnalyticsController.FirstActionAfterStart.Saves);
            LevelList.ShowSavesClicked(Item, Discriminator);
        }

        public void LeaderboardClicked()
        {
            Deps.AnalyticsController.SendFirstActionAfterStart(AnalyticsController.FirstActionAfterStart.Leaderboard);
            ModalDialogUiController.CreateCustom<LeaderboardModal>().Show(Item, Discriminator, isContestItem);
        }

        public void EditClicked()
        {
            Deps.AnalyticsController.SendFirstActionAfterStart(AnalyticsController.FirstActionAfterStart.Editor);
            LevelList.EditClicked(Item);
        }

        public void OnScoreDeleteClicked()
        {
            // Deletes the stored score and hides the holder without running RefreshScore again.
            Level.StorageController.DeleteScore(Item, Discriminator);
            ScoreHolder.gameObject.SetActive(false);
        }

        #endregion Button click events

        public override void Highlight()
        {
            MainButton.Highlight();
        }

        public void DeleteClicked()
        {
            // Replaces every action button with the confirmation content. While the confirmation
            // is active, the hover handlers keep the strip open.
            DeleteButton.gameObject.SetActive(false);
            DeleteConfirmationContent.SetActive(true);

            PlayButton.gameObject.SetActive(false);
            ShowSavesButton.gameObject.SetActive(false);
            EditButton.gameObject.SetActive(false);
            LeaderboardButton.gameObject.SetActive(false);
        }

        public void DeleteYesClicked()
        {
            // The deletion itself is done by the owning LevelList.
            LevelList.DeleteClicked(Item);
        }

        /// <summary>
        /// Also called from SetItem to reset rows. It restores the buttons through the normal
        /// visibility rules rather than switching all of them on.
        /// </summary>
        public void DeleteNoClicked()
        {
            DeleteConfirmationContent.SetActive(false);
            ShowRelevantButtons();
        }
    }
}
