/*
 * Declares the Steam service the game uses: workshop upload, voting and subscription for level
 * definitions, playtime tracking, Rush Hour leaderboards and user stats upload. It also exposes
 * error and info messages, which ClearMessages clears. Nested entry classes carry leaderboard rows
 * back to callers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

namespace Game.Steam
{
    public interface ISteamController
    {
        string ErrorMessage { get; }
        string InfoMessage { get; }

        public SteamController.UploadCheckResult CheckUpload(Level.LevelDefinition levelDefinition);

        public void UploadToWorkshop(Level.LevelDefinition levelDefinition, Action onCompleted);
        /// <summary>
        /// Nullable, so callers must handle a missing value as well as a number.
        /// </summary>
        public float? UploadProgress { get; }

        bool SharedInWorkshop(Level.LevelDefinition levelDefinition);

        void OpenInWorkshop(Level.LevelDefinition levelDefinition);

        void StartPlaytimeTracking(Level.Level level);

        void StopPlaytimeTracking();

        void PausePlaytimeTracking();

        void ResumePlaytimeTracking();

        /// <summary>
        /// Result? is nullable, so callers must handle a null result as well as a Steam result
        /// code.
        /// </summary>
        Task<Result?> VoteAsync(Level.LevelDefinition levelDefinition, bool vote);

        void ClearMessages();

        Task<bool> SubscribeAndDownload(string uuid, Action<float> progressHandler);

        Task<bool> Unsubscribe(Level.LevelDefinition levelDefinition);

        Task<Leaderboard?> GetLeaderboard(Level.LevelDefinition levelDefinition, string discriminator);

        /// <summary>
        /// The defaults fetch three entries starting at offset 1; the around-user variant takes
        /// three before and two after.
        /// </summary>
        Task<List<RushHourLeaderboardEntry>> FetchRushHourGlobalLeaderboard(Leaderboard leaderboard, int count = 3, int offset = 1);
        Task<List<RushHourLeaderboardEntry>> FetchRushHourGlobalLeaderboardAroundUser(Leaderboard leaderboard, int before = 3, int after = 2);
        Task<List<RushHourLeaderboardEntry>> FetchRushHourFriendsLeaderboard(Leaderboard leaderboard);

        Task<RushHourLeaderboardEntry> FetchRushHourBenchmark(Leaderboard leaderboard, bool friendsOnly = false);

        /// <summary>
        /// Takes the score along with each wave's duration; the returned update is nullable.
        /// </summary>
        Task<LeaderboardUpdate?> SubmitRushHourScore(Leaderboard leaderboard, int score, IEnumerable<TimeSpan> wavesDuration);
        /// <summary>
        /// GameStat.StoreStat calls this after writing a stat to Steam, and only while the Steam
        /// client is valid.
        /// </summary>
        void StoreUserStats();


        public class LeaderboardEntry
        {
            /// <summary>
            /// User is nullable, so an entry can carry a rank and score with no user.
            /// </summary>
            public readonly Friend? User;
            public readonly int GlobalRank;
            public readonly int Score;
            public readonly int TotalCount;

            public LeaderboardEntry(Friend? user, int globalRank, int score, int totalCount)
            {
                User = user;
                GlobalRank = globalRank;
                Score = score;
                TotalCount = totalCount;
            }
        }

        public class RushHourLeaderboardEntry : LeaderboardEntry
        {
            public int? TrafficGeneratorTrafficGeneratorSeed;
            public List<TimeSpan> WavesDuration;

            /// <summary>
            /// totalCount comes last here but fourth in the base constructor. The wave list is kept
            /// as the same reference, not copied.
            /// </summary>
            public RushHourLeaderboardEntry(Friend? user, int globalRank, int score, int? trafficGeneratorSeed, List<TimeSpan> wavesDuration, int totalCount) : base(user, globalRank, score, totalCount)
            {
                WavesDuration = wavesDuration;
                TrafficGeneratorTrafficGeneratorSeed = trafficGeneratorSeed;
            }
        }
    }
}
