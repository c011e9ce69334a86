/*
 * Shows the Steam Rush Hour leaderboard for one level as a sortable list built on
 * AbstractSortedListPanel. SetLevel and OnShow start an async fetch that fills a global list and a
 * friends list. A version counter makes a fetch that has been overtaken by a newer one drop its
 * results, and the loading flag tells the base panel when items are ready. GetItems picks a list
 * from the player's benchmark setting, sorts it through orderDictionary, and SetItem copies panel
 * settings into each row and forwards row clicks through OnItemClick. An entry with no user is
 * inserted to mark ranks that were skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Castle.Core.Internal;
using Game.Context;
using Game.Hud.LeftPanel;
using Game.Level;
using Game.Level.Waves;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using static Game.Score.IWavesScore;
using SortingIcon = Game.Hud.SortingIcon;

namespace Game.Hud.Score {
    public class LeaderboardPanel : AbstractSortedListPanel<
        Steam.ISteamController.RushHourLeaderboardEntry,
        LeaderboardPanelItem,
        LeaderboardColumns
    > {
        
        public LeaderboardPanelItem LeaderboardItemPrefab;

        public event Action<Steam.ISteamController.RushHourLeaderboardEntry> OnItemClick;
        public GameObject EmptyLeaderboardText;
        public Utils.CachedLocalizedString LsLeaderboardEntryCount;
        public GameObject LeaderboardEntryCount;
        public TextMeshProUGUI LeaderboardEntryCountText;
        private int shownWave;

        /// <summary>
        /// Only a positive wave shows the wave time column header. Awake sets this to -1, so the
        /// header starts hidden.
        /// </summary>
        public int ShownWave {
            get { return shownWave; }
            set {
                shownWave = value;
                WaveTimeHeader.SetActive(ShownWave > 0);
            }
        }

        /// <summary>
        /// Copied into every row in SetItem.
        /// </summary>
        public bool ShowPlayWithSeedButtons;
        [Header("Columns changing visibility")]
        public GameObject WaveTimeHeader;
        public GameObject SeedHeader;

        [Header("Sorting options changing visibility")]
        public GameObject SortPosition;
        public GameObject SortPlayer;
        public GameObject SortWaveTime;
        public GameObject SortTotalTime;
        public GameObject SortScore;
        public GameObject SortSeed;

        protected override LeaderboardColumns DefaultColumn => LeaderboardColumns.Position;

        protected override Dictionary<LeaderboardColumns, Func<Steam.ISteamController.RushHourLeaderboardEntry, object>>
            OrderDictionary => orderDictionary;

        /// <summary>
        /// Maps each sortable column to the key the base class sorts by.
        /// </summary>
        private Dictionary<LeaderboardColumns, Func<Steam.ISteamController.RushHourLeaderboardEntry, object>>
            orderDictionary =
                new Dictionary<LeaderboardColumns, Func<Steam.ISteamController.RushHourLeaderboardEntry, object>>() {
                    {
                        LeaderboardColumns.Position,
                        leaderboardEntry => leaderboardEntry.GlobalRank
                    },
                    {
                        LeaderboardColumns.Player,
                        leaderboardEntry => leaderboardEntry.User!.Value.Name
                    },
                    {
                        LeaderboardColumns.WaveTime,
                        leaderboardEntry => leaderboardEntry.WavesDuration.Count == 0 ? 0d : leaderboardEntry.WavesDuration[
                                Mathf.Max(Mathf.Min(WavesLevel.CurrentScript.WaveOrdinal - 1,
                                    leaderboardEntry.WavesDuration.Count), 1) - 1]
                            .TotalSeconds
                    },
                    {
                        LeaderboardColumns.TotalTime,
                        leaderboardEntry => leaderboardEntry.WavesDuration.Sum(durations => durations.TotalSeconds)
                    },
                    {
                        LeaderboardColumns.Score,
                        leaderboardEntry => leaderboardEntry.Score
                    },
                    {
                        LeaderboardColumns.Seed,
                        LeaderboardEntry => LeaderboardEntry.TrafficGeneratorTrafficGeneratorSeed
                    },
                };

        /// <summary>
        /// No text filters are defined for this panel.
        /// </summary>
        protected override Dictionary<LeaderboardColumns, Func<Steam.ISteamController.RushHourLeaderboardEntry, string, bool>>
            FilterDictionary => null;

        private LevelDefinition leaderboardLevelDefinition;
        private string leaderboardLevelDiscriminator;
        private bool showingContestLeaderboard;
        /// <summary>
        /// Raised at the start of every fetch. Each await compares it with the captured value, so
        /// only the newest fetch writes results.
        /// </summary>
        private int fetchVersion;

        /// <summary>
        /// async void, so callers never wait for it; ItemsLoaded reports false while loading is
        /// set, and every early return of the latest fetch clears it again.
        /// </summary>
        private async void FetchRushHourLeaderBoard() {
            int version = ++fetchVersion;
            loading = true;
            LeaderboardEntryCount.SetActiveWithCheck(false);
            // The loading flag must be cleared on this early return. Otherwise ItemsLoaded would
            // report false until another fetch finishes.
            if (leaderboardLevelDefinition == null || Deps == null) {
                loading = false;
                return;
            }

            Leaderboard? leaderboard = await Deps.SteamController.GetLeaderboard(leaderboardLevelDefinition, leaderboardLevelDiscriminator);
            // A superseded fetch returns without touching loading, because the newer fetch owns
            // that flag now.
            if (version != fetchVersion) {
                return;
            }
            if (!leaderboard.HasValue) {
                loading = false;
                return;
            }

            // Returns the top entries as they are unless the current user is absent or sits at
            // index 9 or lower. Entries ahead of the user are counted, so a user at index 4 gives
            // 4 and the top list is kept. An absent user counts the whole list.
            async Task<List<Steam.ISteamController.RushHourLeaderboardEntry>> FetchGlobalLeaderboard(Leaderboard board) {
                List<Steam.ISteamController.RushHourLeaderboardEntry> result = await Deps.SteamController.FetchRushHourGlobalLeaderboard(board, 12, 1);

                if (result.TakeWhile(item => !(item.User.HasValue && item.User.Value.IsMe)).Count() < 9) {
                    return result;
                }

                List<Steam.ISteamController.RushHourLeaderboardEntry> aroundPlayer =
                    await Deps.SteamController.FetchRushHourGlobalLeaderboardAroundUser(board, before: 2, after: 3);

                // If no entries come back around the user, the plain top list is used.
                if (aroundPlayer.Count == 0) {
                    return result;
                }

                // Takes the top five, then bridges to the user's neighbourhood. If that block
                // starts at rank 7, the sixth top entry fills rank 6, which exists because the top
                // list then has at least 9 entries. If it starts later, a gap entry is added.
                // Example: user at rank 20 gives ranks 1 to 5, a gap entry at rank 6, then ranks
                // 18 to 23.
                List<Steam.ISteamController.RushHourLeaderboardEntry> combined = new List<Steam.ISteamController.RushHourLeaderboardEntry>();
                combined.AddRange(result.Take(5));
                if (aroundPlayer.First().GlobalRank == 7) {
                    combined.Add(result[5]);
                } else if (aroundPlayer.First().GlobalRank > 7) {
                    AddSpacingInfo(combined);
                }

                // Drops entries around the user whose rank is already covered, so ranks never
                // repeat when the user is near the top.
                combined.AddRange(aroundPlayer.SkipWhile(record => record.GlobalRank <= combined.Last().GlobalRank));
                return combined;
            }

            List<Steam.ISteamController.RushHourLeaderboardEntry> global = await FetchGlobalLeaderboard(leaderboard.Value);
            if (version != fetchVersion) {
                return;
            }
            leaderboardGlobal = global;
            if (!leaderboardGlobal.IsNullOrEmpty()) {
                // More entries exist below the list, so the last one is replaced by a gap entry.
                // Example: 12 entries on a board of 500 means rank 12 is removed and a gap entry
                // with rank 12 is appended after rank 11.
                if (leaderboardGlobal.Last().GlobalRank < leaderboard.Value.EntryCount) {
                    leaderboardGlobal.RemoveAt(leaderboardGlobal.Count - 1);
                    AddSpacingInfo(leaderboardGlobal);
                }
            }

            LsLeaderboardEntryCount.FillLocalizedString(s => LeaderboardEntryCountText.text = s, leaderboard.Value.EntryCount);
            // Friends are fetched after the global list, and loading is cleared only once both are
            // stored.
            List<Steam.ISteamController.RushHourLeaderboardEntry> friends = await Deps.SteamController.FetchRushHourFriendsLeaderboard(leaderboard.Value);
            if (version != fetchVersion) {
                return;
            }
            leaderboardFriends = friends;

            loading = false;
        }

        /// <summary>
        /// Appends a marker entry with no user, ranked one past the last entry and scored one below
        /// it, with no wave durations. The collection must not be empty, since Last throws on an
        /// empty sequence.
        /// </summary>
        internal static void AddSpacingInfo(ICollection<Steam.ISteamController.RushHourLeaderboardEntry> result) {
            Steam.ISteamController.RushHourLeaderboardEntry last = result.Last();
            result.Add(new Steam.ISteamController.RushHourLeaderboardEntry(
                null,
                last.GlobalRank + 1,
                last.Score - 1,
                null,
                new List<TimeSpan>(),
                last.TotalCount
            ));
        }

        protected override void Awake() {
            base.Awake();
            LazyInitiated = true;
            // Goes through the property so the wave time header is hidden from the start.
            ShownWave = -1;
        }

        /// <summary>
        /// Stores the level that the fetch and each row read. The seed column header is shown only
        /// outside contests.
        /// </summary>
        public void SetLevel(LevelDefinition levelDefinition, string discriminator, bool isContest) {
            leaderboardLevelDefinition = levelDefinition;
            leaderboardLevelDiscriminator = discriminator;
            showingContestLeaderboard = isContest;
            SeedHeader.SetActive(!isContest);
            // Every level change starts a new fetch; an earlier one still running is discarded
            // when it finishes.
            FetchRushHourLeaderBoard();
        }

        protected override LeaderboardPanelItem GetItemPrefab() {
            return LeaderboardItemPrefab;
        }

        protected override void OnShow() {
            base.OnShow();
            // Every time the panel is shown, fresh results are requested.
            FetchRushHourLeaderBoard();
        }

        private bool loading;

        protected override bool ItemsLoaded() {
            return !loading;
        }

        /// <summary>
        /// Lets the sort option toggles be rewritten only when the benchmark domain has changed
        /// since the last GetItems call.
        /// </summary>
        private BenchmarkDomain lastShownDomain;

        protected override IList<Steam.ISteamController.RushHourLeaderboardEntry> GetItems() {
            var benchmarkReference = PlayerSettings.GetBenchmarkReference();

            if (benchmarkReference != lastShownDomain) {
                // Sort options are hidden for the global domain and shown for the own-best and
                // friends domains.
                this.SortPosition.SetActive(!(benchmarkReference == BenchmarkDomain.Global));
                this.SortPlayer.SetActive(!(benchmarkReference == BenchmarkDomain.Global));
                this.SortWaveTime.SetActive(!(benchmarkReference == BenchmarkDomain.Global));
                this.SortTotalTime.SetActive(!(benchmarkReference == BenchmarkDomain.Global));
                this.SortScore.SetActive(!(benchmarkReference == BenchmarkDomain.Global));
                this.SortSeed.SetActive(!(benchmarkReference == BenchmarkDomain.Global));
            }
            
            // Own best filters the global list down to the current user's entries. The switch has
            // no default arm, so any other domain value throws.
            var items = benchmarkReference switch {
                BenchmarkDomain.OwnBestGame => leaderboardGlobal?.Where(entry => entry.User.HasValue && entry.User.Value.IsMe),
                BenchmarkDomain.Friends => leaderboardFriends,
                BenchmarkDomain.Global => leaderboardGlobal
            };

            lastShownDomain = benchmarkReference;

            // A list that is null or empty shows the empty-leaderboard text and returns an empty
            // list instead of null.
            if (items.IsNullOrEmpty()) {
                EmptyLeaderboardText.SetActiveWithCheck(true);
                LeaderboardEntryCountText.gameObject.SetActiveWithCheck(false);
                return new List<Steam.ISteamController.RushHourLeaderboardEntry>();
            }

            EmptyLeaderboardText.SetActiveWithCheck(false);
            // The total entry count is shown only for the global domain.
            LeaderboardEntryCount.SetActiveWithCheck(benchmarkReference == BenchmarkDomain.Global);

            return SortAndFilterEnumerable(items).ToList();
        }

        protected override void SetItem(
                LeaderboardPanelItem panelItem,
                Steam.ISteamController.RushHourLeaderboardEntry item,
                bool evenItem
            ) {
            // These fields are set before base.SetItem, so they are already in place while the
            // base fills the row.
            panelItem.shownWave = ShownWave;
            panelItem.leaderboardLevelDefinition = leaderboardLevelDefinition;
            panelItem.showPlayWithSeedButton = ShowPlayWithSeedButtons;
            panelItem.isContest = showingContestLeaderboard;
            base.SetItem(panelItem, item, evenItem);
            panelItem.OnClick += entry => OnItemClick?.Invoke(entry);
        }

        /// <summary>
        /// Both lists stay null until a fetch stores them. GetItems treats null as empty.
        /// </summary>
        private List<Steam.ISteamController.RushHourLeaderboardEntry> leaderboardFriends;
        private List<Steam.ISteamController.RushHourLeaderboardEntry> leaderboardGlobal;

        /// <summary>
        /// Each SortBy method passes its column and the clicked icon to the base ChangeOrder.
        /// </summary>
        public void SortByPosition(SortingIcon icon) {
            ChangeOrder(LeaderboardColumns.Position, icon);
        }

        public void SortByPlayer(SortingIcon icon) {
            ChangeOrder(LeaderboardColumns.Player, icon);
        }

        public void SortByWaveTime(SortingIcon icon) {
            ChangeOrder(LeaderboardColumns.WaveTime, icon);
        }

        public void SortByTotalTime(SortingIcon icon) {
            ChangeOrder(LeaderboardColumns.TotalTime, icon);
        }

        public void SortByScore(SortingIcon icon) {
            ChangeOrder(LeaderboardColumns.Score, icon);
        }

        public void SortBySeed(SortingIcon icon) {
            ChangeOrder(LeaderboardColumns.Seed, icon);
        }
    }
}
