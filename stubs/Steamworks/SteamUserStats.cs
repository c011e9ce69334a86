// Stand-in for Facepunch.Steamworks: SteamUserStats with in-memory stats, achievements and leaderboards (Steamworks.Data types).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static partial class SteamUserStats
    {
        internal sealed partial class BoardEntry
        {
            /// <summary>
            /// Keeps stats, achievements and leaderboards for the process in static collections
            /// under Sync. Ranks are recomputed from Ranked on each call, and events are queued
            /// with SteamClient.Post, so they fire only on RunCallbacks.
            /// </summary>
            public ulong User;
            public int Score;
            public int[] Details;
            public long Order;
        }

        internal sealed partial class Board
        {
            public string Name;
            public LeaderboardSort Sort;
            public LeaderboardDisplay Display;
            public readonly List<BoardEntry> Entries = new List<BoardEntry>();

            public bool Better(int candidate, int current) => Sort == LeaderboardSort.Ascending ? candidate < current : candidate > current;

            public List<BoardEntry> Ranked() => Entries
                .OrderBy(e => Sort == LeaderboardSort.Ascending ? e.Score : -(long)e.Score)
                .ThenBy(e => e.Order)
                .ToList();
        }

        internal sealed partial class AchievementData
        {
            public string Name;
            public bool Achieved;
            public DateTime? UnlockTime;
            public bool Stored;
        }

        internal static readonly object Sync = new object();
        internal static readonly Dictionary<string, Board> Boards = new Dictionary<string, Board>();
        internal static readonly Dictionary<string, AchievementData> AchievementsById = new Dictionary<string, AchievementData>();
        private static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();
        private static long entryOrder;

        public static event Action<SteamId, Result> OnUserStatsReceived;
        public static event Action<Result> OnUserStatsStored;
        public static event Action<Achievement, int, int> OnAchievementProgress;

        internal static void StandInReset()
        {
            lock (Sync)
            {
                Boards.Clear();
                AchievementsById.Clear();
                intStats.Clear();
                floatStats.Clear();
            }
        }

        /// <summary>
        /// Reports success through OnUserStatsReceived on the next RunCallbacks without fetching
        /// anything, so stats keep only what this process set.
        /// </summary>
        public static bool RequestCurrentStats()
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }

            var user = SteamClient.SteamId;
            SteamClient.Post(() => OnUserStatsReceived?.Invoke(user, Result.OK));
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }

            var unlocked = new List<Achievement>();
            lock (Sync)
            {
                foreach (var pair in AchievementsById)
                {
                    if (pair.Value.Achieved && !pair.Value.Stored)
                    {
                        pair.Value.Stored = true;
                        unlocked.Add(new Achievement(pair.Key));
                    }
                }
            }

            SteamClient.Post(() =>
            {
                OnUserStatsStored?.Invoke(Result.OK);
                foreach (var achievement in unlocked)
                {
                    OnAchievementProgress?.Invoke(achievement, 0, 0);
                }
            });
            return true;
        }

        public static bool SetStat(string name, int value)
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }

            lock (Sync)
            {
                intStats[name] = value;
            }

            return true;
        }

        public static bool SetStat(string name, float value)
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }

            lock (Sync)
            {
                floatStats[name] = value;
            }

            return true;
        }

        public static int GetStatInt(string name)
        {
            lock (Sync)
            {
                return SteamClient.IsValid && intStats.TryGetValue(name, out var value) ? value : 0;
            }
        }

        public static float GetStatFloat(string name)
        {
            lock (Sync)
            {
                return SteamClient.IsValid && floatStats.TryGetValue(name, out var value) ? value : 0f;
            }
        }

        public static Task<Leaderboard?> FindOrCreateLeaderboardAsync(string name, LeaderboardSort sort, LeaderboardDisplay display)
        {
            if (!SteamClient.IsValid || string.IsNullOrEmpty(name))
            {
                return Task.FromResult<Leaderboard?>(null);
            }

            lock (Sync)
            {
                if (!Boards.ContainsKey(name))
                {
                    Boards[name] = new Board { Name = name, Sort = sort, Display = display };
                }
            }

            return Task.FromResult<Leaderboard?>(new Leaderboard(name));
        }

        internal static LeaderboardUpdate? Submit(string board, int score, int[] details, bool force)
        {
            if (!SteamClient.IsValid)
            {
                return null;
            }

            lock (Sync)
            {
                if (!Boards.TryGetValue(board, out var data))
                {
                    return null;
                }

                ulong user = SteamClient.SteamId.Value;
                var ranked = data.Ranked();
                int oldRank = ranked.FindIndex(e => e.User == user) + 1;
                var entry = data.Entries.FirstOrDefault(e => e.User == user);
                bool changed = false;
                if (entry == null)
                {
                    entry = new BoardEntry { User = user, Score = score, Details = details ?? new int[0], Order = ++entryOrder };
                    data.Entries.Add(entry);
                    changed = true;
                }
                else if (force || data.Better(score, entry.Score))
                {
                    changed = entry.Score != score || !(entry.Details ?? new int[0]).SequenceEqual(details ?? new int[0]);
                    entry.Score = score;
                    entry.Details = details ?? new int[0];
                    entry.Order = ++entryOrder;
                }

                int newRank = data.Ranked().FindIndex(e => e.User == user) + 1;
                return new LeaderboardUpdate { Score = score, Changed = changed, NewGlobalRank = newRank, OldGlobalRank = oldRank };
            }
        }

        internal static LeaderboardEntry[] Range(string board, Func<List<BoardEntry>, int> from, Func<List<BoardEntry>, int> to, bool friendsOnly)
        {
            if (!SteamClient.IsValid)
            {
                return null;
            }

            lock (Sync)
            {
                if (!Boards.TryGetValue(board, out var data))
                {
                    return null;
                }

                var ranked = data.Ranked();
                var result = new List<LeaderboardEntry>();
                if (friendsOnly)
                {
                    ulong user = SteamClient.SteamId.Value;
                    for (int i = 0; i < ranked.Count; i++)
                    {
                        // Friends are those listed in SteamFriends.StandInFriends, not the user's
                        // Steam friends list.
                        if (ranked[i].User == user || SteamFriends.StandInFriends.Contains(ranked[i].User))
                        {
                            result.Add(ToEntry(ranked[i], i + 1));
                        }
                    }
                }
                else
                {
                    int first = Math.Max(1, from(ranked));
                    int last = Math.Min(ranked.Count, to(ranked));
                    for (int rank = first; rank <= last; rank++)
                    {
                        result.Add(ToEntry(ranked[rank - 1], rank));
                    }
                }

                return result.Count == 0 ? null : result.ToArray();
            }
        }

        private static LeaderboardEntry ToEntry(BoardEntry entry, int rank)
        {
            return new LeaderboardEntry { User = new Friend(entry.User), GlobalRank = rank, Score = entry.Score, Details = (int[])entry.Details.Clone() };
        }
    }
}

namespace Steamworks.Data
{
    public partial struct LeaderboardEntry
    {
        public Friend User;
        public int GlobalRank;
        public int Score;
        public int[] Details;

        public override string ToString() => $"{User}: {Score} (#{GlobalRank})";
    }

    public partial struct LeaderboardUpdate
    {
        public int Score;
        public bool Changed;
        public int NewGlobalRank;
        public int OldGlobalRank;
    }

    public partial struct Leaderboard
    {
        private readonly string name;

        internal Leaderboard(string name)
        {
            this.name = name;
        }

        public string Name => name;

        public int EntryCount
        {
            get
            {
                lock (SteamUserStats.Sync)
                {
                    return SteamClient.IsValid && name != null && SteamUserStats.Boards.TryGetValue(name, out var board) ? board.Entries.Count : 0;
                }
            }
        }

        public Task<LeaderboardUpdate?> SubmitScoreAsync(int score, int[] details = null)
        {
            return Task.FromResult(SteamUserStats.Submit(name, score, details, false));
        }

        public Task<LeaderboardEntry[]> GetScoresAsync(int count, int offset = 1)
        {
            return Task.FromResult(SteamUserStats.Range(name, _ => offset, _ => offset + count - 1, false));
        }

        public Task<LeaderboardEntry[]> GetScoresAroundUserAsync(int start = -10, int end = 10)
        {
            ulong user = SteamClient.SteamId.Value;
            int Rank(List<SteamUserStats.BoardEntry> ranked) => ranked.FindIndex(e => e.User == user) + 1;
            return Task.FromResult(SteamUserStats.Range(name, r => Rank(r) == 0 ? int.MaxValue : Rank(r) + start, r => Rank(r) == 0 ? int.MinValue : Rank(r) + end, false));
        }

        public Task<LeaderboardEntry[]> GetScoresFromFriendsAsync()
        {
            return Task.FromResult(SteamUserStats.Range(name, null, null, true));
        }

        public override string ToString() => name;
    }

    public partial struct Achievement
    {
        internal string Value;

        public Achievement(string name)
        {
            Value = name;
        }

        private SteamUserStats.AchievementData Data
        {
            get
            {
                lock (SteamUserStats.Sync)
                {
                    return SteamClient.IsValid && Value != null && SteamUserStats.AchievementsById.TryGetValue(Value, out var data) ? data : null;
                }
            }
        }

        public string Identifier => Value;

        public string Name => Data?.Name;

        public bool State => Data?.Achieved ?? false;

        public bool Trigger(bool apply = true)
        {
            var data = Data;
            if (data == null)
            {
                return false;
            }

            lock (SteamUserStats.Sync)
            {
                if (!data.Achieved)
                {
                    data.Achieved = true;
                    data.UnlockTime = DateTime.UtcNow;
                    data.Stored = false;
                }
            }

            if (apply)
            {
                SteamUserStats.StoreStats();
            }

            return true;
        }

        public override string ToString() => Value;
    }
}
