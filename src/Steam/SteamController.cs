/*
 * Connects the game to Steam for workshop levels, leaderboards, playtime tracking and stat
 * storage, with state kept on one Unity component. Workshop uploads run off the main thread: the
 * continuation only stores a closure in finishInMainThread, and Update runs that closure on the
 * main thread. Rush Hour scores are written with a ten-int header before the wave durations, and
 * LeaderboardAsRushHourLeaderboard reads that same layout back. StoreUserStats and Update share a
 * throttle: calls that come too soon, or that fail, set a queue flag, and Update retries once the
 * minimum interval has passed.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Castle.Core.Internal;
using Game.Level;
using Steamworks;
using Steamworks.Data;
using Steamworks.Ugc;
using UnityEngine;
using Utils;
using AbstractController = Game.Controller.AbstractController;
using Debug = UnityEngine.Debug;

namespace Game.Steam
{
    public class SteamController : AbstractController, ISteamController
    {
        /// <summary>
        /// App id given to ForAppId on every workshop upload in UploadToWorkshop.
        /// </summary>
        public const uint MainAppId = 1124180;
        public const uint DemoAppId = 2013930;
        public const uint LanrivikAppId = 1896900;

        /// <summary>
        /// Filled from Deps in Awake, so it is only usable once Awake has run.
        /// </summary>
        public IStorageController StorageController = null!;

        /// <summary>
        /// Upload fraction reported by SubmitAsync while an upload runs; reset to null when the
        /// upload finishes.
        /// </summary>
        public float? UploadProgress { get; private set; }
        /// <summary>
        /// ErrorMessage and InfoMessage are set through the localized strings below and cleared
        /// together by ClearMessages at the start of each upload.
        /// </summary>
        public string? ErrorMessage { get; private set; }
        public string? InfoMessage { get; private set; }

        // Workshop
        public CachedLocalizedString LsSteamUploadFinished = null!;
        public CachedLocalizedString LsSteamLimitExceeded = null!;
        public CachedLocalizedString LsSteamUploadFailed = null!;
        public CachedLocalizedString LsSteamItemMissing = null!;

        /// <summary>
        /// Single slot for work that must run on the main thread; Update takes it, clears it, then
        /// invokes it, so only the latest assigned action runs.
        /// </summary>
        private Action? finishInMainThread;
        private PublishedFileId? playtimeTrackedFor;
        /// <summary>
        /// Set while a workshop upload is running; CheckUpload reports UploadInProgress while it is
        /// true.
        /// </summary>
        private bool uploadInProgress;
        /// <summary>
        /// Minimum number of seconds between two SteamUserStats.StoreStats calls.
        /// </summary>
        private const int StoreSteamUserStatsMinInterval = 30;
        private bool storeUserStatsQueued;
        private TimeSpan lastStoreUserStatsCallTime;

        protected override void Awake()
        {
            base.Awake();

            StorageController = Deps.StorageController;

            // Starting at minus the interval lets the first call go through at once: at Time.time
            // 0, 0 - (-30) = 30, which is not below 30.
            lastStoreUserStatsCallTime = TimeSpan.FromSeconds(-StoreSteamUserStatsMinInterval);
        }

        private void Update()
        {
            // Flushes a queued store only after the interval has passed; for example, with the
            // last call at 100 s, a queued store runs on the first frame after 130 s.
            if (storeUserStatsQueued &&
                UnityEngine.Time.time - lastStoreUserStatsCallTime.TotalSeconds > StoreSteamUserStatsMinInterval)
            {
                storeUserStatsQueued = false;
                StoreUserStats();
            }

            if (finishInMainThread is { } finishInMainThreadLocal)
            {
                // The slot is cleared before the call, so the action can set finishInMainThread
                // again without its new value being lost.
                finishInMainThread = null;
                finishInMainThreadLocal();
            }
        }

        private void OnEnable()
        {
            SteamFriends.OnGameOverlayActivated += OverlayActivated;
        }

        private void OnDisable()
        {
            SteamFriends.OnGameOverlayActivated -= OverlayActivated;
        }

        /// <summary>
        /// Pauses game time while the Steam overlay is open and resumes it when the overlay closes;
        /// does nothing when Deps.GameControllers is null.
        /// </summary>
        private void OverlayActivated(bool overlayEnabled)
        {
            if (Deps.GameControllers == null)
            {
                return;
            }

            if (overlayEnabled)
            {
                Deps.GameControllers.TimeController.PauseTime();
            }
            else
            {
                Deps.GameControllers.TimeController.ResumeTime();
            }
        }

        public enum UploadCheckResult
        {
            Ok,
            UnavailableInDemo,
            SteamClientInvalid,
            SteamClientNotLoggedOn,
            UploadInProgress,
            DefaultName,
            ScreenshotMissing
        }

        /// <summary>
        /// Returns the first failing check in order: Steam client state, then a running upload,
        /// then the default level name, then the screenshot; Ok only when all pass.
        /// </summary>
        public UploadCheckResult CheckUpload(LevelDefinition levelDefinition)
        {
            if (!SteamClient.IsValid)
            {
                return UploadCheckResult.SteamClientInvalid;
            }

            if (!SteamClient.IsLoggedOn)
            {
                return UploadCheckResult.SteamClientNotLoggedOn;
            }

            if (uploadInProgress)
            {
                return UploadCheckResult.UploadInProgress;
            }

            if (levelDefinition.Name == Deps.LocalizationController.NewLevelName)
            {
                return UploadCheckResult.DefaultName;
            }

            if (!StorageController.ScreenshotExists(levelDefinition))
            {
                return UploadCheckResult.ScreenshotMissing;
            }

            return UploadCheckResult.Ok;
        }

        /// <summary>
        /// The uuid must parse as a ulong workshop file id, and the query must return exactly one
        /// item; any other outcome logs an error and returns false.
        /// </summary>
        public async Task<bool> SubscribeAndDownload(string uuid, Action<float> progressHandler)
        {
            if (!ulong.TryParse(uuid, out var id))
            {
                return false;
            }

            var fileQuery = Query.Items.WithFileId(id);
            ResultPage? resultPage = await fileQuery.GetPageAsync(1);
            if (!resultPage.HasValue)
            {
                Debug.LogError($"Error processing query for map with id {uuid}");
                return false;
            }

            if (resultPage.Value.ResultCount != 1)
            {
                Debug.LogError($"Map with id {uuid}: 1 expected, {resultPage.Value.ResultCount}");
                return false;
            }

            Item item = resultPage.Value.Entries.First();

            // Subscribes only when not already subscribed, so a repeat call does not subscribe a
            // second time.
            bool subscribed = item.IsSubscribed;
            if (!item.IsSubscribed)
            {
                subscribed = await item.Subscribe();
            }

            if (!subscribed)
            {
                Debug.LogError($"Can not subscribe to map with id {uuid}");
                return false;
            }

            // An item that is already installed reports full progress once and skips the download.
            if (item.IsInstalled)
            {
                progressHandler(1f);
                return true;
            }

            bool downloaded = await item.DownloadAsync(progressHandler);

            return downloaded;
        }

        /// <summary>
        /// Returns false without calling Steam when the level is not stored on Steam or its uuid is
        /// not numeric.
        /// </summary>
        public async Task<bool> Unsubscribe(LevelDefinition levelDefinition)
        {
            if (levelDefinition.Storage != Storage.Steam)
            {
                return false;
            }

            if (!ulong.TryParse(levelDefinition.Uuid, out var id))
            {
                return false;
            }

            Item item = Deps.SteamStorageController.GetItemById(id);
            return await item.Unsubscribe();
        }

        /// <summary>
        /// The board name is the level uuid, plus "-discriminator" when one is given, e.g. uuid 123
        /// with "hard" gives "123-hard". The board is created if it does not exist, sorted
        /// descending by numeric score.
        /// </summary>
        public async Task<Leaderboard?> GetLeaderboard(LevelDefinition levelDefinition, string? discriminator)
        {
            var leaderboardName = levelDefinition.Uuid;
            if (!string.IsNullOrEmpty(discriminator))
            {
                leaderboardName += $"-{discriminator}";
            }

            Leaderboard? leaderboard = await SteamUserStats.FindOrCreateLeaderboardAsync(leaderboardName, LeaderboardSort.Descending, LeaderboardDisplay.Numeric);
            return leaderboard;
        }

        /// <summary>
        /// With the defaults, count 3 from offset 1, this returns the top three entries. A null
        /// result from Steam becomes an empty list.
        /// </summary>
        public async Task<List<ISteamController.RushHourLeaderboardEntry>> FetchRushHourGlobalLeaderboard(Leaderboard leaderboard, int count = 3, int offset = 1)
        {
            var records = await leaderboard.GetScoresAsync(count, offset) ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsRushHourLeaderboard(records, leaderboard.EntryCount);
        }

        /// <summary>
        /// The range is relative to the user's rank, so the defaults ask for three entries above
        /// and two below the user.
        /// </summary>
        public async Task<List<ISteamController.RushHourLeaderboardEntry>> FetchRushHourGlobalLeaderboardAroundUser(Leaderboard leaderboard, int before = 3, int after = 2)
        {
            var records = await leaderboard.GetScoresAroundUserAsync(-before, after) ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsRushHourLeaderboard(records, leaderboard.EntryCount);
        }

        public async Task<List<ISteamController.RushHourLeaderboardEntry>> FetchRushHourFriendsLeaderboard(Leaderboard leaderboard)
        {
            var records = await leaderboard.GetScoresFromFriendsAsync() ?? Array.Empty<LeaderboardEntry>();
            return LeaderboardAsRushHourLeaderboard(records, leaderboard.EntryCount);
        }

        /// <summary>
        /// Picks a middle-ranked score for comparison. Returns null for an empty board or when no
        /// records come back.
        /// </summary>
        public async Task<ISteamController.RushHourLeaderboardEntry?> FetchRushHourBenchmark(Leaderboard leaderboard, bool friendsOnly = false)
        {
            if (leaderboard.EntryCount == 0)
            {
                return null;
            }

            // Middle rank, rounded up: 7 entries give 4, and 8 entries also give 4.
            int offset = (leaderboard.EntryCount + 1) / 2;

            LeaderboardEntry[] records;
            if (friendsOnly)
            {
                // The friends list ignores the offset, so the benchmark there is taken from the
                // first friend records.
                records = await leaderboard.GetScoresFromFriendsAsync();
            }
            else
            {
                records = await leaderboard.GetScoresAsync(2, offset);
            }

            if (records.IsNullOrEmpty())
            {
                return null;
            }

            // Of at most two records, the user's own entry is dropped, so when the user holds the
            // middle rank the next record is returned instead.
            return LeaderboardAsRushHourLeaderboard(
                        records
                            .Take(2)
                            .Where(record =>
                                record.User.Id != SteamClient.SteamId),
                        leaderboard.EntryCount
                    ) // First record that is not the user
                    .FirstOrDefault();
        }

        /// <summary>
        /// Turns raw leaderboard entries into Rush Hour entries, reading seed and wave durations
        /// from each entry's details array by its layout number at index 0.
        /// </summary>
        private List<ISteamController.RushHourLeaderboardEntry> LeaderboardAsRushHourLeaderboard(IEnumerable<LeaderboardEntry> scores, int totalCount)
        {
            var leaderboardEntries = new List<ISteamController.RushHourLeaderboardEntry>();
            scores.ForEach(score =>
            {
                int? trafficGeneratorSeed = default;
                string? version = default;
                int? levelHash = default;
                List<TimeSpan> wavesDuration;
                // Entries submitted without details get an empty wave list and a null seed.
                if (score.Details.IsNullOrEmpty())
                {
                    wavesDuration = new List<TimeSpan>();
                }
                else
                {
                    var detailsIter = score.Details;
                    int versionAlgo = detailsIter[0];
                    int i;
                    switch (versionAlgo)
                    {
                        case 1:
                            // In layout 2 this reads index 1, which SubmitRushHourScore fills with
                            // the traffic generator seed. The level hash is written at index 3.
                            trafficGeneratorSeed = detailsIter[1];
                            i = 2;
                            break;
                        // Layout 2 matches SubmitRushHourScore. For example, details [2, seed,
                        // ver, hash, six reserved, 61000, 58500] give waves of 61 s and 58.5 s.
                        case 2:
                            trafficGeneratorSeed = detailsIter[1];
                            version = Utils.StringUtils.IntToVersion(detailsIter[2]);
                            levelHash = detailsIter[3];
                            // Version and level hash are only logged below;
                            // RushHourLeaderboardEntry receives the seed and waves but not these
                            // two.
                            i = 10;
                            break;
                        default:
                            // Unknown layouts skip 100 ints, so for arrays of up to 100 ints the
                            // wave list comes out empty.
                            i = 100;
                            break;
                    }

                    // Durations are stored as whole milliseconds.
                    wavesDuration = detailsIter.Skip(i).Select(duration => TimeSpan.FromMilliseconds(duration)).ToList();
                }
                Debug.Log($"Leaderboard record retrieved: {score.GlobalRank} {score.User} {score.Score} {trafficGeneratorSeed} {version} {levelHash}");
                leaderboardEntries.Add(new ISteamController.RushHourLeaderboardEntry(score.User, score.GlobalRank, score.Score, trafficGeneratorSeed, wavesDuration, totalCount));
            });
            return leaderboardEntries;
        }

        // Record info is of this form:
        // 0: Reserved to identify record version algorithm
        // 1: Traffic Generator seed
        // 2: Game version as numeric value
        // 3: Hash as numeric value
        // 4-9: Reserved for future use
        // 10+: Wave durations by wave number
        public async Task<LeaderboardUpdate?> SubmitRushHourScore(Leaderboard leaderboard, int score, IEnumerable<TimeSpan> wavesDuration)
        {
            // The level hash bytes are reduced to one int so it fits in a details slot.
            var hash = MathUtils.BytesToInt(Deps.LevelController.CurrentLevel.Hash);
            var gameVersion = StringUtils.VersionToInt(Deps.LevelController.CurrentLevel.LevelDefinition.GameVersion);
            // Index 0 tells the reader which layout to parse. Slots 4–9 are filled with
            // int.MinValue so the waves always begin at index 10.
            var details = new List<int>
                {
                    2, // Rush Hour version algorithm
                    Game.Level.Waves.WavesLevel.CurrentScript.TrafficGeneratorSeed,
                    gameVersion,
                    hash,
                    int.MinValue,
                    int.MinValue,
                    int.MinValue,
                    int.MinValue,
                    int.MinValue,
                    int.MinValue
                }
                .Concat(
                    wavesDuration.Select(duration => (int)duration.TotalMilliseconds)
                )
                .ToArray();

            return await SubmitScore(leaderboard, score, details);
        }

        /// <summary>
        /// Returns null when Steam gives back no update, so callers can tell a failed submission
        /// from a received update.
        /// </summary>
        private async Task<LeaderboardUpdate?> SubmitScore(Leaderboard leaderboard, int score, int[]? details = default)
        {
            LeaderboardUpdate? scoreSubmitted = await leaderboard.SubmitScoreAsync(score, details);

            if (!scoreSubmitted.HasValue)
            {
                Debug.Log($"Leaderboard not not updated {leaderboard.Name}");
                return null;
            }

            return scoreSubmitted;
        }

        /// <summary>
        /// Starts a workshop upload and returns at once. The result is handled later on the main
        /// thread through finishInMainThread, and onCompleted runs there only if the cleanup after
        /// the upload succeeds.
        /// </summary>
        void ISteamController.UploadToWorkshop(LevelDefinition levelDefinition, Action onCompleted)
        {
            ClearMessages();
            // Set before any failure can happen, so the early return after a failed copy must
            // clear it again.
            uploadInProgress = true;

            // A stored file id means the level was shared before, so the existing item is updated
            // instead of a new one being created.
            PublishedFileId? fileId = StorageController.GetCustomLevelSteamId(levelDefinition);
            var previewPath = StorageController.CreatePreview(levelDefinition);
            // Difficulty 1–5 maps to a workshop tag, e.g. 3 becomes "Moderate"; any other value is
            // tagged "Unrated".
            var levelDifficulty = levelDefinition.Difficulty switch
            {
                1 => "Basic",
                2 => "Easy",
                3 => "Moderate",
                4 => "Challenging",
                5 => "Ludicrous",
                _ => "Unrated"
            };

            // The copy step reports its outcome as a string, and any value other than "Success" is
            // passed on as the argument of the failure message.
            var copyStatus = StorageController.CopyLevelForWorkshopUpload(levelDefinition.Uuid);
            if (copyStatus != "Success")
            {
                uploadInProgress = false;
                LsSteamUploadFailed.FillLocalizedStringOnce(s => ErrorMessage = s, copyStatus);
                return;
            }

            // An unlisted scoring model yields an empty tag string.
            var tagGameMode = levelDefinition.ScoringModel switch
            {
                ScoringModel.Score => "Timetable",
                ScoringModel.Economy => "Endless",
                ScoringModel.RushHour => "Rush Hour",
                _ => ""
            };
            // Content is uploaded from a WorkshopUpload folder inside the level's community
            // directory, which the copy step above fills.
            var workshopUploadDir = Path.Combine(StorageController.LevelDirPath(Storage.Community, levelDefinition.Uuid), "WorkshopUpload");

            Editor editor = fileId is { } idLocal
                                ? new Editor(idLocal)
                                : Editor.NewCommunityFile;
            editor = editor
                     .WithTitle(levelDefinition.Name)
                     .WithContent(workshopUploadDir)
                     .WithTag(tagGameMode)
                     .WithTag(levelDifficulty)
                     .WithTag("ToS202206")
                     .WithPublicVisibility()
                     .WithMetaData($"Consent to license: {DateTime.Now}")
                     .WithPreviewFile(previewPath)
                     .ForAppId(MainAppId);

            // ContinueWith may run off the main thread, so it only assigns the closure, and Update
            // later runs it on the main thread.
            editor.SubmitAsync(new Progress<float>(f => UploadProgress = f))
                  .ContinueWith(task => finishInMainThread = () =>
                  {
                      uploadInProgress = false;
                      UploadProgress = default;
                      bool success = false;

                      // Faulted or cancelled tasks skip the result handling and fall through to
                      // the generic failure message with the task status, e.g. "Faulted".
                      if (task.Status == TaskStatus.RanToCompletion)
                      {
                          PublishedFileId? uploadedFileId = task.Result.FileId;
                          // A returned id other than 0 is saved, so later uploads update this same
                          // item.
                          if (uploadedFileId != 0)
                          {
                              StorageController.StoreCustomLevelSteamId(levelDefinition, uploadedFileId.Value);
                          }

                          // If Steam requires the workshop agreement, the item page is opened in
                          // the overlay so the user can accept it.
                          if (task.Result.NeedsWorkshopAgreement)
                          {
                              Deps.SocialLinks.OpenSteamWorkshopInOverlay(uploadedFileId!.Value);
                          }

                          if (task.Result.Success)
                          {
                              LsSteamUploadFinished.FillLocalizedStringOnce(s => InfoMessage = s);
                              success = true;
                          }
                          else if (task.Result.Result == Result.LimitExceeded)
                          {
                              LsSteamLimitExceeded.FillLocalizedStringOnce(
                                  s => ErrorMessage = s,
                                  MathUtils.ToMegabytes(SteamRemoteStorage.QuotaUsedBytes),
                                  MathUtils.ToMegabytes(SteamRemoteStorage.QuotaBytes));
                              success = true;
                          }
                          else if (task.Result.Result == Result.FileNotFound)
                          {
                              StorageController.DeleteCustomLevelSteamId(levelDefinition);
                              LsSteamItemMissing.FillLocalizedStringOnce(s => ErrorMessage = s);
                              success = true;
                          }
                      }

                      if (!success)
                      {
                          LsSteamUploadFailed.FillLocalizedStringOnce(s => ErrorMessage = s, new[] {task.Status == TaskStatus.RanToCompletion ? task.Result.Result.ToString() : task.Status.ToString()});
                      }

                      // Cleanup runs after every finished upload, whether it succeeded or failed;
                      // a cleanup failure replaces any earlier message and skips onCompleted.
                      var cleanupStatus = StorageController.CleanupAfterWorkshopUpload(levelDefinition.Uuid);
                      if (cleanupStatus != "Success")
                      {
                          uploadInProgress = false;
                          LsSteamUploadFailed.FillLocalizedStringOnce(s => ErrorMessage = s, cleanupStatus);
                          return;
                      }

                      onCompleted();
                  });
        }

        /// <summary>
        /// A null level, or one without a stored workshop id, counts as not shared.
        /// </summary>
        public bool SharedInWorkshop(LevelDefinition? levelDefinition)
        {
            return levelDefinition is not null && StorageController.GetCustomLevelSteamId(levelDefinition) != null;
        }

        public void OpenInWorkshop(LevelDefinition levelDefinition)
        {
            PublishedFileId? fileId = StorageController.GetCustomLevelSteamId(levelDefinition);
            if (fileId is not { } value)
            {
                return;
            }

            Deps.SocialLinks.OpenSteamWorkshop(value);
        }

        /// <summary>
        /// Only numeric ids of Steam-stored levels are tracked. The id is kept so that Pause,
        /// Resume and Stop act on the same item.
        /// </summary>
        public void StartPlaytimeTracking(Level.Level level)
        {
            if (level.LevelDefinition.Storage != Storage.Steam)
            {
                return;
            }

            if (!ulong.TryParse(level.LevelDefinition.Uuid, out var id))
            {
                return;
            }

            playtimeTrackedFor = id;
            SteamUGC.StartPlaytimeTracking(id);
        }

        /// <summary>
        /// Stops Steam tracking but keeps the id, so ResumePlaytimeTracking can restart it.
        /// </summary>
        public void PausePlaytimeTracking()
        {
            if (playtimeTrackedFor is not { } playtimeTrackedForLocal)
            {
                return;
            }

            SteamUGC.StopPlaytimeTracking(playtimeTrackedForLocal);
        }

        public void ResumePlaytimeTracking()
        {
            if (playtimeTrackedFor is not { } playtimeTrackedForLocal)
            {
                return;
            }

            SteamUGC.StartPlaytimeTracking(playtimeTrackedForLocal);
        }

        /// <summary>
        /// For levels not stored on Steam, or with a non-numeric uuid, this returns the default
        /// Result value rather than null, without calling Steam.
        /// </summary>
        public async Task<Result?> VoteAsync(LevelDefinition levelDefinition, bool vote)
        {
            if (levelDefinition.Storage != Storage.Steam)
            {
                return default(Result);
            }

            if (!ulong.TryParse(levelDefinition.Uuid, out var id))
            {
                return default(Result);
            }

            Item item = Deps.SteamStorageController.GetItemById(id);
            return await item.Vote(vote);
        }

        public void ClearMessages()
        {
            ErrorMessage = null;
            InfoMessage = null;
        }

        /// <summary>
        /// Unlike Pause, this forgets the id, so a later Resume does nothing until tracking starts
        /// again.
        /// </summary>
        public void StopPlaytimeTracking()
        {
            if (playtimeTrackedFor is not { } playtimeTrackedForLocal)
            {
                return;
            }

            SteamUGC.StopPlaytimeTracking(playtimeTrackedForLocal);
            playtimeTrackedFor = default;
        }

        /// <summary>
        /// Throttled so StoreStats runs at most once per interval; calls that come too early only
        /// set the queue flag, and Update flushes it later.
        /// </summary>
        public void StoreUserStats()
        {
            if (UnityEngine.Time.time - lastStoreUserStatsCallTime.TotalSeconds < StoreSteamUserStatsMinInterval)
            {
                // Too soon since the last call, queue it for later
                storeUserStatsQueued = true;
                return;
            }

            var storeOk = SteamUserStats.StoreStats();

            // Write the last call time whether it succeeds or not to avoid hammering Steam
            lastStoreUserStatsCallTime = TimeSpan.FromSeconds(UnityEngine.Time.time);

            // A failed store is queued again, so Update retries it after the interval.
            if (!storeOk)
            {
                storeUserStatsQueued = true;
                Debug.LogWarning("steam user stats not stored, trying again later");
                return;
            }
        }
    }
}
