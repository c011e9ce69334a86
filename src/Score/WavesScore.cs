/*
 * Tracks the score of a rush-hour run and compares it with personal, friends and global
 * benchmarks. On level start it loads the player's saved best from PlayerPrefs and local storage,
 * then fetches leaderboard benchmarks in the background. Each finished wave turns the unused part
 * of one hour of play into points, plays a floating-text animation of that conversion and records
 * the wave's duration. From wave ten on, and on failure, the total goes to the Steam leaderboard
 * when submission is enabled, then to local storage. Clear resets the per-game state between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Castle.Core.Internal;
using DG.Tweening;
using UnityEngine;
using Utils;
using Game.Controller;
using Game.Level;
using Game.Steam;
using UnityEngine.Events;

namespace Game.Score
{
    public class WavesScore : AbstractController, IWavesScore
    {
        private const int SecondsPerTrainScore = 60;

        private const float TrainScoreWaveFactor = 0.5f;

        public const float ScoreToWaveScreenInterval = 2f;

        public FloatingText FloatingScorePrefab;

        public Transform UIHolder;

        public Utils.CachedLocalizedString LsBenchmarkGlobal;

        public Utils.CachedLocalizedString LsBenchmarkFriends;

        public Utils.CachedLocalizedString LsBenchmarkPersonal;

        /// <summary>
        /// Personal best built at level start; the score comes from the storage controller and the
        /// wave durations from PlayerPrefs.
        /// </summary>
        private ISteamController.RushHourLeaderboardEntry ownRecord;

        private ISteamController.RushHourLeaderboardEntry friendsBenchmark;

        /// <summary>
        /// An override, when set, takes precedence over the fetched benchmark of its domain in
        /// every score, holder and duration lookup.
        /// </summary>
        private ISteamController.RushHourLeaderboardEntry friendsBenchmarkOverride;

        private ISteamController.RushHourLeaderboardEntry globalBenchmark;

        private ISteamController.RushHourLeaderboardEntry globalBenchmarkOverride;

        /// <summary>
        /// One entry per finished wave in order, so index 0 holds wave 1; also what SubmitScore
        /// sends as the run's wave durations.
        /// </summary>
        private List<TimeSpan> currentGameWavesDuration = new List<TimeSpan>();

        /// <summary>
        /// Stays null until a leaderboard submission completes; each later submission replaces it.
        /// </summary>
        private Steamworks.Data.LeaderboardUpdate? submitScoreToLeaderboardResult;

        /// <summary>
        /// Set only when SubmitLocalScore gets past StorageController.SubmitScore, and read by
        /// RecordCreated for the personal domain.
        /// </summary>
        private bool ownScoreUpdated;

        /// <summary>
        /// Floaters from the most recent conversion only, because AnimateTimeToScoreConversion
        /// empties the list before adding new ones.
        /// </summary>
        private readonly List<FloatingText> scoreFloaters = new List<FloatingText>();

        public bool ScoringEnabled
        {
            get
            {
                return Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Game.Level.ScoringModel.RushHour;
            }
        }

        public bool AnimationInProgress
        {
            get
            {
                return scoreFloaters.Any(text => !text.IsCompleted);
            }
        }

        public int Score { get; set; }

        private bool LeaderboardScoreUpdated
        {
            get { return submitScoreToLeaderboardResult?.Changed == true; }
        }

        private DG.Tweening.Tween scoreIncrementAnimation;

        public int AnimatedScore { get; private set; }

        public TimeSpan AnimatedTime { get; private set; }

        private void OnEnable()
        {
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted, false);
        }

        private void OnDisable()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        /// <summary>
        /// args[0] must be the started Level; non-rush-hour levels skip both fetches, so the
        /// benchmark fields keep whatever Clear left.
        /// </summary>
        private void OnLevelStarted(object[] args)
        {
            var level = (Level.Level)args[0];
            if (level.LevelDefinition.ScoringModel != Game.Level.ScoringModel.RushHour)
            {
                return;
            }
            var discriminator = Deps.StorageController.LevelDiscriminator(Deps.LevelController.StartSettings);
            // FetchLeaderboardBenchmarks is async void and is not awaited, so the friends and
            // global benchmarks stay null until both network calls return.
            FetchOwnBestGame(level, discriminator);
            FetchLeaderboardBenchmarks(level, discriminator);
        }

        private void FetchOwnBestGame(Game.Level.Level level, string discriminator)
        {
            var levelDefinition = level.LevelDefinition;
            var serializedOwnRecord = PlayerPrefs.GetString(GetWavesDurationKey(levelDefinition.Uuid, discriminator));
            // PlayerPrefs.GetString returns an empty string, not null, for a missing key. The check
            // treats an empty string as a missing record.
            if (string.IsNullOrEmpty(serializedOwnRecord))
            {
                return;
            }
            var savedWavesScore = JsonUtility.FromJson<SavedWavesScore>(serializedOwnRecord);
            // The score is taken from the storage controller rather than from the JSON's score
            // field; only the durations come from the saved record.
            ownRecord = new(null, 1, Deps.StorageController.GetScore(level.LevelDefinition, discriminator), null, savedWavesScore?.WavesDuration, 1);
            LogFetchedRecord("own", levelDefinition, discriminator, ownRecord);
        }

        /// <summary>
        /// For uuid "abc" the key is "wavesDuration_abc", or "wavesDuration_abc-x" when the
        /// discriminator is "x"; SubmitLocalScore writes the same key.
        /// </summary>
        private static string GetWavesDurationKey(string uuid, string discriminator)
        {
            var result = "wavesDuration_" + uuid;
            if (discriminator != null)
            {
                result += "-" + discriminator;
            }
            return result;
        }

        private static string GetLastContestKey(string uuid)
        {
            return "lastContest_" + uuid;
        }

        private async void FetchLeaderboardBenchmarks(Game.Level.Level level, string discriminator)
        {
            var levelDefinition = level.LevelDefinition;
            var leaderboard = await Deps.SteamController.GetLeaderboard(levelDefinition, discriminator);
            if (leaderboard == null)
            {
                Debug.Log("Leaderboard not returned for " + levelDefinition.Uuid);
                return;
            }
            Debug.Log("Leaderboard found " + leaderboard.Value.Name);

            // Global is fetched before friends, and each result is stored as soon as it arrives,
            // so the global benchmark can show up first.
            globalBenchmark = await Deps.SteamController.FetchRushHourBenchmark(leaderboard.Value, false);
            LogFetchedRecord("global", levelDefinition, discriminator, globalBenchmark);
            friendsBenchmark = await Deps.SteamController.FetchRushHourBenchmark(leaderboard.Value, true);
            LogFetchedRecord("friends", levelDefinition, discriminator, friendsBenchmark);
        }

        /// <summary>
        /// Reads the real play time before ResetPlayTime clears it. Example: 40 min 30.5 s played
        /// leaves a 19 min 29.5 s bonus, 1169.5 s, floored to 1169 points; over an hour gives zero.
        /// </summary>
        public void WaveFinished(int waveOrdinal)
        {
            var realPlayTime = Deps.GameControllers.TimeController.RealPlayTime;
            var gameBonusTime = TimeSpan.FromHours(1) - Deps.GameControllers.TimeController.RealPlayTime;

            if (gameBonusTime < TimeSpan.Zero)
            {
                gameBonusTime = TimeSpan.Zero;
            }

            var timeScore = Mathf.FloorToInt((float)gameBonusTime.TotalSeconds);

            // Runs before Score is increased, so the animation starts from the old total and its
            // increments bring AnimatedScore up to the new one.
            AnimateTimeToScoreConversion(timeScore, gameBonusTime, ScoreToWaveScreenInterval, ScoreIncrementMin: 10, ScoreIncrementMax: 100);
            Deps.GameControllers.TimeController.ResetPlayTime();
            Score += timeScore;
            currentGameWavesDuration.Add(realPlayTime);

            // Every finished wave from the tenth on submits again, so later waves replace the
            // earlier submission result.
            if (waveOrdinal >= 10)
            {
                SubmitScore();
            }
        }

        public void WaveFailed()
        {
            SubmitScore();
        }

        /// <summary>
        /// Only Friends and Global can be overridden; asking about any other domain throws.
        /// </summary>
        public bool IsBenchmarkOverriden(IWavesScore.BenchmarkDomain domain)
        {
            return domain switch
            {
                IWavesScore.BenchmarkDomain.Friends => friendsBenchmarkOverride != null,
                IWavesScore.BenchmarkDomain.Global => globalBenchmarkOverride != null,
                _ => throw new ArgumentException($"Can not override benchmark domain {domain}")
            };
        }

        public void SetBenchmarkOverride(IWavesScore.BenchmarkDomain domain, ISteamController.RushHourLeaderboardEntry leaderboardEntry)
        {
            switch (domain)
            {
                case IWavesScore.BenchmarkDomain.Friends:
                    friendsBenchmarkOverride = leaderboardEntry;
                    break;
                case IWavesScore.BenchmarkDomain.Global:
                    globalBenchmarkOverride = leaderboardEntry;
                    break;
                default:
                    throw new ArgumentException($"Can not override benchmark domain {domain}");
            }
            // Raised after the field is set, so listeners read the new value; passing null clears
            // the override and still raises the event.
            Deps.EventManager.TriggerWaveBenchmarkOverrideSet();
        }

        /// <summary>
        /// An overridden domain is labelled with the override holder's name rather than the
        /// localized text; the lookups go through Deps.WavesScore instead of this instance, and
        /// CurrentGame throws.
        /// </summary>
        public string BenchmarkLabel(IWavesScore.BenchmarkDomain domain)
        {
            return domain switch
              {
                  IWavesScore.BenchmarkDomain.OwnBestGame => LsBenchmarkPersonal.GetLocalizedString(),
                  IWavesScore.BenchmarkDomain.Friends => Deps.WavesScore.IsBenchmarkOverriden(IWavesScore.BenchmarkDomain.Friends) ? Deps.WavesScore.GetBenchmarkScoreHolder(IWavesScore.BenchmarkDomain.Friends) : LsBenchmarkFriends.GetLocalizedString(),
                  IWavesScore.BenchmarkDomain.Global => Deps.WavesScore.IsBenchmarkOverriden(IWavesScore.BenchmarkDomain.Global) ? Deps.WavesScore.GetBenchmarkScoreHolder(IWavesScore.BenchmarkDomain.Global) : LsBenchmarkGlobal.GetLocalizedString(),
                  _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(domain)
              };
        }

        /// <summary>
        /// Needs a current level. Order: online submission first, then the local save, then the
        /// finished flag; the local steps run even when submission is disabled.
        /// </summary>
        private async void SubmitScore()
        {
            var levelDefinition = Deps.LevelController.CurrentLevel.LevelDefinition;
            var levelStartSettings = Deps.LevelController.StartSettings;
            var discriminator = Deps.StorageController.LevelDiscriminator(levelStartSettings);

            if (PlayerSettings.GetLeaderboardSubmissionEnabled())
            {
                // The leaderboard lookup returning nothing skips only the online submission; the
                // local save and finish flag below still happen.
                var leaderboard = await Deps.SteamController.GetLeaderboard(levelDefinition, discriminator);
                if (leaderboard == null)
                {
                    Debug.Log("Leaderboard not returned for " + levelDefinition.Uuid);
                }
                else
                {
                    Debug.Log("Leaderboard found " + leaderboard.Value.Name);
                    submitScoreToLeaderboardResult = await Deps.SteamController.SubmitRushHourScore(leaderboard.Value, Score, currentGameWavesDuration);
                }
            }
            SubmitLocalScore(levelDefinition, discriminator, Score, currentGameWavesDuration);
            Deps.StorageController.FlagFinished(levelDefinition, discriminator);
        }

        /// <summary>
        /// Returns null when there is no leaderboard or the call around the user returns null or
        /// nothing. With a range of 0 to 0 the single entry is expected to be the player's, and
        /// Single throws if there are more.
        /// </summary>
        public async Task<ISteamController.RushHourLeaderboardEntry> FetchOwnScore(LevelDefinition levelDefinition, string discriminator)
        {
            var leaderboard = await Deps.SteamController.GetLeaderboard(levelDefinition, discriminator);
            if (leaderboard == null)
            {
                return null;
            }
            var entries = await Deps.SteamController.FetchRushHourGlobalLeaderboardAroundUser(leaderboard.Value, 0, 0);
            if (entries == null)
            {
                return null;
            }
            if (entries.Count == 0)
            {
                return null;
            }
            var ownEntry = entries.Single();
            // Mirrors the online entry into local storage; the contest-participation check inside
            // uses the current start settings, not this level definition.
            SubmitLocalScore(levelDefinition, discriminator, ownEntry.Score, ownEntry.WavesDuration);
            return ownEntry;
        }

        /// <summary>
        /// A stored participation wins. Otherwise the hard-coded level and discriminator pairs are
        /// tried in order, so for "LonDLR" a stored score under "launch" is returned before
        /// "unstbl".
        /// </summary>
        public IWavesScore.SavedContestParticipation LastContestParticipation(LevelDefinition levelDefinition)
        {
            var lastContestKey = GetLastContestKey(levelDefinition.Uuid);
            if (PlayerPrefs.HasKey(lastContestKey))
            {
                return JsonUtility.FromJson<IWavesScore.SavedContestParticipation>(PlayerPrefs.GetString(lastContestKey, null));
            }

            // FIX legacy challenges challenges
            if (FixChallenges("2787386272", "axonaa", out var savedContestParticipation))
            {
                return savedContestParticipation;
            }
            if (FixChallenges("TokyoRUS", "tokyoc", out savedContestParticipation))
            {
                return savedContestParticipation;
            }
            if (FixChallenges("LonDLR", "launch", out savedContestParticipation))
            {
                return savedContestParticipation;
            }
            if (FixChallenges("LonDLR", "unstbl", out savedContestParticipation))
            {
                return savedContestParticipation;
            }
            // FIX legacy challenges challenges
            return null;

            // Succeeds only for the given uuid when storage holds a score (GetScore not -1), and
            // returns a participation dated zero ticks, equal to DateTime.MinValue.
            bool FixChallenges(string uuid, string discriminator, out IWavesScore.SavedContestParticipation result)
            {
                result = null;

                if (levelDefinition.Uuid != uuid)
                {
                    return false;
                }
                if (Deps.StorageController.GetScore(levelDefinition, discriminator) == -1)
                {
                    return false;
                }
                result = new IWavesScore.SavedContestParticipation(discriminator, new DateTime(0));
                return true;
            }
        }

        /// <summary>
        /// Nothing more is written when StorageController.SubmitScore returns false, so the
        /// durations, the personal-best flag and the contest entry follow the stored score.
        /// </summary>
        private void SubmitLocalScore(LevelDefinition levelDefinition, string discriminator, int score, IEnumerable<TimeSpan> wavesDuration)
        {
            if (!StorageController.SubmitScore(levelDefinition, discriminator, score))
            {
                return;
            }
            ownScoreUpdated = true;
            var serializedOwnRecord = JsonUtility.ToJson(new SavedWavesScore(score, wavesDuration));
            PlayerPrefs.SetString(GetWavesDurationKey(levelDefinition.Uuid, discriminator), serializedOwnRecord);
            // The contest key is written only when the run counts as contest participation and
            // leaderboard submission is enabled, stamped with the local time.
            if (Deps.LevelController.StartSettings.ContestParticipation && PlayerSettings.GetLeaderboardSubmissionEnabled())
            {
                var lastContestKey = GetLastContestKey(levelDefinition.Uuid);
                var lastContestValue = JsonUtility.ToJson(new IWavesScore.SavedContestParticipation(discriminator, DateTime.Now));
                PlayerPrefs.SetString(lastContestKey, lastContestValue);
            }
        }

        /// <summary>
        /// Null when no record has been loaded for the domain; CurrentGame has no case and throws.
        /// </summary>
        public int? GetBenchmarkScore(IWavesScore.BenchmarkDomain domain)
        {
            return domain switch
            {
                IWavesScore.BenchmarkDomain.OwnBestGame => ownRecord?.Score,
                IWavesScore.BenchmarkDomain.Friends => (friendsBenchmarkOverride ?? friendsBenchmark)?.Score,
                IWavesScore.BenchmarkDomain.Global => (globalBenchmarkOverride ?? globalBenchmark)?.Score,
                _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
            };
        }


        public string GetBenchmarkScoreHolder(IWavesScore.BenchmarkDomain domain)
        {
            return domain switch
            {
                IWavesScore.BenchmarkDomain.Friends => (friendsBenchmarkOverride ?? friendsBenchmark)?.User?.Name,
                IWavesScore.BenchmarkDomain.Global => (globalBenchmarkOverride ?? globalBenchmark)?.User?.Name,
                _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
            };
        }

        /// <summary>
        /// waveOrdinal is 1-based. Example: five durations and ordinal 3 give index 2; ordinal 6
        /// returns null.
        /// </summary>
        public TimeSpan? GetBenchmarkWaveDuration(IWavesScore.BenchmarkDomain domain, int waveOrdinal)
        {
            var wavesDurations = WavesDurations(domain);
            if (wavesDurations.IsNullOrEmpty() || wavesDurations.Count < waveOrdinal || wavesDurations.Count == 0)
            {
                return null;
            }
            return wavesDurations[waveOrdinal - 1];
        }

        /// <summary>
        /// Friends compares the submitted score with the fetched friends benchmark, not an
        /// override; with no benchmark, any changed submission counts. Global needs the new global
        /// rank to be 1.
        /// </summary>
        public bool RecordCreated(IWavesScore.BenchmarkDomain domain)
        {
            return domain switch
            {
                IWavesScore.BenchmarkDomain.OwnBestGame => ownScoreUpdated,
                IWavesScore.BenchmarkDomain.Friends => LeaderboardScoreUpdated && (friendsBenchmark == null || submitScoreToLeaderboardResult!.Value.Score > friendsBenchmark.Score),
                IWavesScore.BenchmarkDomain.Global => LeaderboardScoreUpdated && submitScoreToLeaderboardResult!.Value.NewGlobalRank == 1,
                _ => throw new ArgumentOutOfRangeException(nameof(domain), domain, null)
            };
        }

        /// <summary>
        /// CurrentGame returns the live list, so callers see later waves added to it; the other
        /// domains can return null.
        /// </summary>
        private List<TimeSpan> WavesDurations(IWavesScore.BenchmarkDomain domain)
        {
            return domain switch
            {
                IWavesScore.BenchmarkDomain.CurrentGame => currentGameWavesDuration,
                IWavesScore.BenchmarkDomain.OwnBestGame => ownRecord?.WavesDuration,
                IWavesScore.BenchmarkDomain.Friends => (friendsBenchmarkOverride ?? friendsBenchmark)?.WavesDuration,
                IWavesScore.BenchmarkDomain.Global => (globalBenchmarkOverride ?? globalBenchmark)?.WavesDuration,
                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(domain)
            };
        }

        /// <summary>
        /// Example: CurrentGame holding 1:00 and 1:30 with Global holding 1:20 gives 1:30; domains
        /// with no data give null.
        /// </summary>
        public TimeSpan? MaxWaveDuration(params IWavesScore.BenchmarkDomain[] domains)
        {
            // Domains with no data return null and are treated as empty sequences.
            // Max over TimeSpan? returns null for an empty result.
            return domains.SelectMany(domain => WavesDurations(domain) ?? new List<TimeSpan>()).Select(duration => (TimeSpan?)duration).Max();
        }

        /// <summary>
        /// Floaters and the animated score and time are left as they are; the next conversion
        /// resets them.
        /// </summary>
        public void Clear()
        {
            Score = 0;
            currentGameWavesDuration.Clear();
            ownRecord = null;
            friendsBenchmark = null;
            friendsBenchmarkOverride = null;
            globalBenchmark = null;
            globalBenchmarkOverride = null;
            submitScoreToLeaderboardResult = null;
            ownScoreUpdated = false;
        }

        /// <summary>
        /// JSON form of a run: wave durations are kept as millisecond doubles so JsonUtility writes
        /// them as a plain number array.
        /// </summary>
        [Serializable]
        public class SavedWavesScore
        {
            public int score;
            public List<double> wavesDuration;

            /// <summary>
            /// Converts back to TimeSpans, for example 90000 becomes 1:30; a missing array gives an
            /// empty list instead of null.
            /// </summary>
            public List<TimeSpan> WavesDuration => wavesDuration?.Select(TimeSpan.FromMilliseconds).ToList() ?? new List<TimeSpan>();

            private SavedWavesScore() { }

            public SavedWavesScore(int score, IEnumerable<TimeSpan> wavesDuration)
            {
                this.score = score;
                this.wavesDuration = wavesDuration.Select((TimeSpan duration) => duration.TotalMilliseconds).ToList();
            }

            public SavedWavesScore(WavesScore wavesScore) : this(wavesScore.Score, wavesScore.currentGameWavesDuration)
            {
            }

            /// <summary>
            /// Replaces the target's wave list with a newly built list, not the one this object
            /// holds.
            /// </summary>
            public void Load(WavesScore wavesScore)
            {
                wavesScore.Score = score;
                wavesScore.currentGameWavesDuration = WavesDuration;
            }

        }

        /// <summary>
        /// Splits scoreToAdd into random chunks, each shown by a floater. Random.Range with ints
        /// excludes the maximum, so with 10 and 100 a chunk is 10 to 99, and the last chunk is cut
        /// to what remains. Zero points create no floaters.
        /// </summary>
        private void AnimateTimeToScoreConversion(int scoreToAdd, TimeSpan playTime, float animationTime, int ScoreIncrementMin = 10, int ScoreIncrementMax = 50)
        {
            scoreFloaters.Clear();
            AnimatedTime = playTime;
            AnimatedScore = Deps.WavesScore.Score;
            var ScoreLeftToAdd = scoreToAdd;
            var totalDelayOffset = 0f;
            var centerPos = new Vector3(Screen.width / 2 - 50, Screen.height - 50, 0);

            // Milliseconds of displayed time per point, negative so the clock counts down as
            // points land. Example: 1,169,500 ms over 1169 points is about -1000.4, so a 50-point
            // chunk moves the clock by -50021 ms.
            var timeToScoreFactor = -playTime.TotalMilliseconds / scoreToAdd;

            while (ScoreLeftToAdd > 0)
            {
                var scoreIncrement = UnityEngine.Random.Range(ScoreIncrementMin, ScoreIncrementMax);
                if (scoreIncrement > ScoreLeftToAdd)
                {
                    scoreIncrement = ScoreLeftToAdd;
                }
                ScoreLeftToAdd -= scoreIncrement;

                // Larger chunks animate longer: the chunk is mapped from the increment range onto
                // animationTime / 4 through animationTime, 0.5 to 2 s with the 2 s interval.
                var animationLength = MathUtils.Map(scoreIncrement, ScoreIncrementMin, ScoreIncrementMax, animationTime / 4f, animationTime);

                var startPosition = new Vector3(Screen.width / 2 + UnityEngine.Random.Range(-120, 120), 130, 0);
                // Delays add up as each chunk's share of the total. Example: 50 of 1169 points
                // with 2 s adds about 0.0855 s, and the last floater starts at the full 2 s.
                var delayOffset = (float)scoreIncrement / (float)scoreToAdd * animationTime;
                totalDelayOffset += delayOffset;
                var timeUpAnimation = MathUtils.Map(scoreIncrement, ScoreIncrementMin, ScoreIncrementMax, 60, 100);
                var floater = FloatingScorePrefab.GetPooledInstance<FloatingText>(UIHolder);
                floater.transform.position = startPosition;
                // Each floater gets callbacks that move the displayed clock and score by its own
                // chunk; the score callback uses the instant path of IncrementScore.
                floater.Init(centerPos, animationLength, scoreIncrement, totalDelayOffset, timeUpAnimation, () => IncrementTime((int)Math.Round(scoreIncrement * timeToScoreFactor)), () => IncrementScore(scoreIncrement));
                scoreFloaters.Add(floater);
            }
        }

        /// <summary>
        /// With a positive duration the running tween is completed first, so the new tween starts
        /// from the final value of the previous one.
        /// </summary>
        private void IncrementScore(int scoreIncrement, float animateOverTime = -1)
        {
            if (animateOverTime > 0)
            {
                scoreIncrementAnimation.Complete();
                scoreIncrementAnimation = DG.Tweening.DOTween.To(() => AnimatedScore, x => AnimatedScore = x, AnimatedScore + scoreIncrement, animateOverTime).SetEase(DG.Tweening.Ease.InOutSine).Play();
            }
            else
            {
                AnimatedScore += scoreIncrement;
            }
        }

        /// <summary>
        /// Keeps the displayed clock at zero or above, and sets it to zero once every floater has
        /// started, which also drops any remainder left by rounding each chunk.
        /// </summary>
        private void IncrementTime(int timeIncrement)
        {
            AnimatedTime += TimeSpan.FromMilliseconds(timeIncrement);
            if (AnimatedTime < TimeSpan.Zero)
            {
                AnimatedTime = TimeSpan.Zero;
            }
            if (scoreFloaters.All(text => text.IsStarted))
            {
                AnimatedTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Writes one debug line for a fetched record, or a not-found line when the record is null.
        /// </summary>
        private void LogFetchedRecord(string domain, Level.LevelDefinition levelDefinition, string discriminator, ISteamController.RushHourLeaderboardEntry record)
        {
            if (record == null)
            {
                Debug.Log($"Fetching {domain} record for {levelDefinition?.Name}#{discriminator} did not find anything");
            }
            else
            {
                Debug.Log($"Fetched {domain} record for {levelDefinition?.Name}#{discriminator}: {record.Score} by {record.User?.Name} in waves {(record.WavesDuration != null ? string.Join(", ", record.WavesDuration) : "")}");
            }
        }

    }
}
