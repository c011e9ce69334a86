/*
 * Lists level definitions in a sortable, filterable main menu panel and sends item actions on to
 * scene and save handling. GetItems either builds a short "play now" list of recently active
 * levels or returns every level of DisplayedCategory, sorted and filtered by the base class. The
 * sort keys and filter predicates come from OrderDictionary and FilterDictionary. Refreshing is
 * not automatic: the list reloads when a map-deleted event arrives, including the one it raises
 * itself after deleting a community level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Hud.LeftPanel;
using Game.Hud.MainMenu.Saves;
using Game.Level;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using Random = System.Random;

namespace Game.Hud.MainMenu {
    public class LevelList : AbstractSortedListPanel<LevelDefinition, LevelListItem, LevelDefinitionColumns> {
        public StorageController StorageController;
        public SaveList SaveList;
        public LevelListItem LevelListItemPrefab;
        public Game.Level.LevelCategory DisplayedCategory;
        public CachedLocalizedString LsTutorial;
        public CachedLocalizedString LsContinueTutorial;


        protected override bool ManualLayout {
            get { return false; }
        }

        protected override LevelDefinitionColumns DefaultColumn {
            get { return LevelDefinitionColumns.Difficulty; }
        }

        protected override void Awake() {
            base.Awake();
            // With automatic updates off, the list reloads only on explicit UpdateNowAsync calls,
            // such as the one made on MapDeleted.
            AutomaticUpdate = false;
            Deps.EventManager.StartListening(Deps.EventManager.MapDeleted, DataChanged);
        }

        /// <summary>
        /// Unsubscribes so that a destroyed list no longer receives MapDeleted callbacks.
        /// </summary>
        private void OnDestroy() {
            Deps.EventManager.StopListening(Deps.EventManager.MapDeleted, DataChanged);
        }

        private void DataChanged(object[] args) {
            UpdateNowAsync();
        }

        protected override IList<LevelDefinition> GetItems() {
            List<LevelDefinition> result;
            // The PlayNow list keeps its own activity ordering and skips the header sort and
            // filters.
            if (DisplayedCategory == LevelCategory.PlayNow) {
                result = PlayNowItems().ToList();
            } else {
                result = SortAndFilterEnumerable(LevelItems(DisplayedCategory)).ToList();
            }

            return result;
        }

        public void HeaderNameClicked(SortingIcon icon) {
            ChangeOrder(LevelDefinitionColumns.Name, icon);
        }

        public void HeaderDifficultyClicked(SortingIcon icon) {
            ChangeOrder(LevelDefinitionColumns.Difficulty, icon);
        }

        public void HeaderDurationClicked(SortingIcon icon) {
            ChangeOrder(LevelDefinitionColumns.Duration, icon);
        }

        public void HeaderTrainsClicked(SortingIcon icon) {
            ChangeOrder(LevelDefinitionColumns.Trains, icon);
        }

        public void HeaderStationsClicked(SortingIcon icon) {
            ChangeOrder(LevelDefinitionColumns.Stations, icon);
        }

        public void FilterByName(TMP_InputField field) {
            SetFilter(LevelDefinitionColumns.Name, field.text);
        }

        public void HeaderRightClicked() {
            ClearFilters();
            ResetOrder();
        }

        /// <summary>
        /// Takes the three most recently active waves, timetable or endless levels. Take runs
        /// before Distinct, so a duplicate makes the result shorter than three. When nothing
        /// qualifies, it falls back to one fixed level from main storage.
        /// </summary>
        private List<LevelDefinition> PlayNowItems() {
            var allWaves = StorageController.GetLevelDefinitions(LevelCategory.Waves);
            var allEndless = StorageController.GetLevelDefinitions(LevelCategory.Endless);
            var allTimetables = StorageController.GetLevelDefinitions(LevelCategory.Timetable);

            List<LevelDefinition> result = LevelsWithActivity(allWaves.Concat(allTimetables).Concat(allEndless))
                .Take(3).Distinct().ToList();

            if (result.Count() == 0) {
                result.Add(StorageController.GetLevelDefinition(Storage.Main, "prague"));
            }

            return result;
        }

        private List<LevelDefinition> LevelItems(LevelCategory displayedCategory) {
            return StorageController.GetLevelDefinitions(displayedCategory).ToList();
        }

        /// <summary>
        /// Maps each level UUID to its newest save write time. Saves without a UUID are dropped,
        /// because a null dictionary key would throw. Community and Steam levels always qualify;
        /// other levels qualify only if they have a save.
        /// </summary>
        private IEnumerable<LevelDefinition> LevelsWithActivity(IEnumerable<LevelDefinition> levelDefinitions) {
            var lastSaveTimes = StorageController.GetSaves().GroupBy(saveFile => saveFile.LevelUuid)
                .Where(file => file.Key != null)
                .ToDictionary(
                    saveFiles => saveFiles.Key,
                    saveFiles => saveFiles
                        .OrderByDescending(saveFile => saveFile.LastWriteTime)
                        .Select(saveFile => saveFile.LastWriteTime)
                        .FirstOrDefault());

            levelDefinitions = levelDefinitions
                .Where(levelDefinition => levelDefinition.Storage == Storage.Community ||
                                          levelDefinition.Storage == Storage.Steam ||
                                          lastSaveTimes.ContainsKey(levelDefinition.Uuid))
                .OrderByDescending(levelDefinition => lastSaveTimes.ContainsKey(levelDefinition.Uuid)
                                                      && lastSaveTimes[levelDefinition.Uuid] >
                                                      levelDefinition.LastWriteDateTime
                    ? lastSaveTimes[levelDefinition.Uuid]
                    : levelDefinition.LastWriteDateTime
                ).ToList();

            return levelDefinitions;
        }

        /// <summary>
        /// Keeps unfinished main and tutorial levels and returns the first one from each group that
        /// shares the same first five UUID characters. Every such UUID must have at least five
        /// characters, or Substring throws.
        /// </summary>
        private IEnumerable<LevelDefinition> LevelSeriesEntryPoints(IEnumerable<LevelDefinition> levelDefinitions) {
            var finishedLevels = StorageController.FinishedLevels;
            return levelDefinitions
                .Where(levelDefinition => levelDefinition.Storage == Storage.Main ||
                                          levelDefinition.Storage == Storage.Tutorial)
                .Where(levelDefinition => !finishedLevels.Contains(levelDefinition.Uuid))
                .GroupBy(levelDefinition => levelDefinition.Uuid.Substring(0, 5))
                .Select(grouping => grouping.First());
        }

        protected override LevelListItem GetItemPrefab() {
            return LevelListItemPrefab;
        }

        protected override void SetItem(LevelListItem panelItem, LevelDefinition item, bool evenItem) {
            base.SetItem(panelItem, item, evenItem);
            // The back reference lets items call list actions such as ShowSavesClicked.
            panelItem.LevelList = this;
        }

        [UsedImplicitly]
        public void CancelClicked() {
            gameObject.SetActive(false);
        }

        public void ItemClicked(LevelDefinition item) {
            SceneController.Get().StartNewGame(item, new DefaultSettings());
        }

        public void ShowSavesClicked(LevelDefinition item, string discriminator = null) {
            SaveList.ShowForLoad(item, discriminator);
        }

        public void EditClicked(LevelDefinition item) {
            SceneController.Get().EditLevel(item, null);
        }

        /// <summary>
        /// Removes the level, refreshes this list, then raises MapDeleted so every listener
        /// reloads, this list included.
        /// </summary>
        public void DeleteClicked(LevelDefinition item) {
            StorageController.RemoveCommunityLevel(item);
            UpdateNowAsync();
            Deps.EventManager.TriggerEvent(Deps.EventManager.MapDeleted);
        }

        /// <summary>
        /// Assumes at least one item exists; with an empty list, GetChild throws.
        /// </summary>
        public void HighlightFirst() {
            ItemList.GetChild(0).GetComponent<LevelListItem>().Highlight();
        }

        /// <summary>
        /// Default and Difficulty both sort by difficulty.
        /// </summary>
        protected override Dictionary<LevelDefinitionColumns, System.Func<LevelDefinition, object>> OrderDictionary {
            get;
        } = new Dictionary<LevelDefinitionColumns, System.Func<LevelDefinition, object>> {
            {LevelDefinitionColumns.Default, (levelDefinitions) => levelDefinitions.Difficulty},
            {LevelDefinitionColumns.Name, (levelDefinitions) => levelDefinitions.Name},
            {LevelDefinitionColumns.Duration, (levelDefinitions) => levelDefinitions.TotalTime},
            {LevelDefinitionColumns.Difficulty, (levelDefinitions) => levelDefinitions.Difficulty},
            {LevelDefinitionColumns.Trains, (levelDefinitions) => levelDefinitions.Trains},
            {LevelDefinitionColumns.Stations, (levelDefinitions) => levelDefinitions.Stations},
        };

        /// <summary>
        /// Only the name column can be filtered. The match is a case-insensitive prefix test, so
        /// "lon" matches "London Loop" but not "New London".
        /// </summary>
        protected override Dictionary<LevelDefinitionColumns, System.Func<LevelDefinition, string, bool>>
            FilterDictionary {
            get;
        } = new Dictionary<LevelDefinitionColumns, System.Func<LevelDefinition, string, bool>> {
            {
                LevelDefinitionColumns.Name,
                (levelDefinitions, value) => levelDefinitions.Name.ToLower().StartsWith(value.ToLower())
            },
        };
    }
}
