/*
 * Sends gameplay telemetry through Unity Analytics: game start, level start, completion and
 * failure, research completion, economy cycle results, tutorial and story steps, and minutes of
 * active play per mode. Level and research events are wired to the event manager in OnEnable and
 * unwired in OnDisable. LevelStarted records the level name and scoring model, which the
 * completion, failure and cycle handlers read and the first two clear. Play time is sampled once a
 * minute from FixedUpdate, counted only if an input action was performed during that minute, and
 * kept per mode in PlayerSettings, with an event each time a mode's counter reaches a multiple of
 * sixty. Every send except the coach yard warning is skipped in debug builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using Game.Context;
using Game.Controller;
using Game.Level;
using Game.Railroad;
using Game.Score;
using Game.Time;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Utils;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;
using static Game.Context.Ctx;
using Application = UnityEngine.Device.Application;

namespace Game
{
    public class AnalyticsController : AbstractController
    {
        /// <summary>
        /// What the player chose first after startup; SendFirstActionAfterStart reports only the
        /// first value it receives.
        /// </summary>
        public enum FirstActionAfterStart
        {
            NewCurrent,
            LoadCurrent,
            NewOther,
            LoadOther,
            Contest,
            Saves,
            Leaderboard,
            Editor,
            Options,
            AddMap
        }

        /// <summary>
        /// Interval between play time samples; each sample that counts adds one to the stored
        /// counter of the current mode.
        /// </summary>
        private static readonly TimeSpan TimeTrackingPeriod = TimeSpan.FromMinutes(1);
        /// <summary>
        /// A time_spent event is sent only when a counter becomes a multiple of this, i.e. after
        /// every 60 counted samples in one mode.
        /// </summary>
        private static readonly int TimeTrackingUnit = 60;

        /// <summary>
        /// Supplies the in-game clock read by EventData.
        /// </summary>
        public TimeController TimeController;
        /// <summary>
        /// Read by LevelCompleted for the score of Score-model levels.
        /// </summary>
        public IncreasingScore IncreasingScore;

        /// <summary>
        /// Snapshot of the level context kept between LevelStarted and the level's end, so a loaded
        /// game can still report completion, failure and cycles for the right level; Load writes
        /// both values back into the controller.
        /// </summary>
        [Serializable]
        public class SavedAnalyticsController
        {
            private readonly string currentLevel;
            private readonly ScoringModel currentLevelScoringModel;

            /// <summary>
            /// Private, so callers can only build a snapshot from a live controller.
            /// </summary>
            private SavedAnalyticsController() { }

            public SavedAnalyticsController(AnalyticsController analyticsController)
            {
                this.currentLevel = analyticsController.currentLevel;
                this.currentLevelScoringModel = analyticsController.currentLevelScoringModel;
            }

            public void Load(AnalyticsController analyticsController)
            {
                analyticsController.currentLevel = currentLevel;
                analyticsController.currentLevelScoringModel = currentLevelScoringModel;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each get, so callers can add their own keys without touching
        /// other events. The game time is truncated to whole minutes: 2 days 05:17:43 becomes
        /// 2.05:17:00.
        /// </summary>
        private Dictionary<string, object> EventData
        {
            get
            {
                var ts = TimeController.CurrentTime;
                var timeSpan = new TimeSpan(ts.Days, ts.Hours, ts.Minutes, 0);
                return new Dictionary<string, object>
                {
                    {"gametime", timeSpan}
                };
            }
        }

        private string currentLevel;
        private ScoringModel currentLevelScoringModel;

        /// <summary>
        /// Time.time deadline of the next play time sample; it moves forward by whole periods so
        /// samples do not drift with frame timing.
        /// </summary>
        private double nextTimeTracking;
        /// <summary>
        /// Set by any of the three input actions and cleared at each counted sample, so a minute
        /// without input adds nothing.
        /// </summary>
        private bool wasRecentInteraction;

        private const string BuildType = "main";
        private const string BuildDist = "steam";

        /// <summary>
        /// Static, so the first action is reported at most once per application run, across
        /// instances and scene reloads.
        /// </summary>
        private static bool firstActionAfterStartSent = false;

        /// <summary>
        /// False in development builds, which keeps test sessions out of the data.
        /// </summary>
        private static bool SendEvents => !Debug.isDebugBuild;

        private void Awake()
        {
            base.Awake();
            // The first sample falls one full period after this object wakes.
            nextTimeTracking = UnityEngine.Time.time + TimeTrackingPeriod.TotalSeconds;
        }

        /// <summary>
        /// These subscriptions must stay paired with the removals in OnDisable, or a disabled
        /// controller would keep receiving events.
        /// </summary>
        private void OnEnable()
        {
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted);
            Deps.EventManager.StartListening(Deps.EventManager.LevelCompleted, LevelCompleted);
            Deps.EventManager.StartListening(Deps.EventManager.LevelFailed, LevelFailed);
            Deps.EventManager.ResearchCompleted += ResearchCompleted;
            Deps.EventManager.CycleReportReady += CycleReportReady;

            Deps.InputActions.GameControls.PrimaryAction.performed += RegisterInteraction;
            Deps.InputActions.GameControls.SecondaryAction.performed += RegisterInteraction;
            Deps.InputActions.GameControls.MiddleAction.performed += RegisterInteraction;
        }

        private void OnDisable()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
            Deps.EventManager.StopListening(Deps.EventManager.LevelCompleted, LevelCompleted);
            Deps.EventManager.StopListening(Deps.EventManager.LevelFailed, LevelFailed);
            Deps.EventManager.ResearchCompleted -= ResearchCompleted;
            Deps.EventManager.CycleReportReady -= CycleReportReady;

            Deps.InputActions.GameControls.PrimaryAction.performed -= RegisterInteraction;
            Deps.InputActions.GameControls.SecondaryAction.performed -= RegisterInteraction;
            Deps.InputActions.GameControls.MiddleAction.performed -= RegisterInteraction;
        }

        /// <summary>
        /// Runs on every physics step, but TrackPlayTime does real work only once its deadline has
        /// passed.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!SendEvents)
            {
                return;
            }

            TrackPlayTime();
        }

        public void GameStarted()
        {
            if (!SendEvents)
            {
                return;
            }

            var data = new Dictionary<string, object> {
                { "build_type", BuildType},
                { "build_dist", BuildDist},
                { "game_version", Application.version},
            };
            // The Steam ID is read only to derive the hashed drp value below.
            var steamId = Steamworks.SteamClient.SteamId.Value;
            // drp is the Base64 form of the SHA-256 hash of the Steam ID joined to a constant
            // suffix, so the raw ID is not part of the payload.
            data["drp"] = Convert.ToBase64String(StringUtils.SHA256Hash($"{steamId}mycoolsalt"));
            AnalyticsEvent.Custom("game_start", data);
        }

        private void TrackPlayTime()
        {
            // Menu time neither counts nor moves the deadline. After five minutes in the menu the
            // deadline is five periods behind, so the next fixed steps each advance it by one
            // period; only the first of them can count, because it clears the interaction flag.
            if (Deps.CurrentMode == GameMode.Menu)
            {
                return;
            }

            if (UnityEngine.Time.time < nextTimeTracking)
            {
                return;
            }

            // Advanced before the interaction check, so an idle minute still uses up its slot
            // instead of being counted later.
            nextTimeTracking += TimeTrackingPeriod.TotalSeconds;

            if (!wasRecentInteraction)
            {
                return;
            }

            // Cleared before counting, so the next sample needs fresh input.
            wasRecentInteraction = false;

            var reportedSegment = IncrementPlayTime();

            if (reportedSegment == null)
            {
                return;
            }

            var data = new Dictionary<string, object> {
                { "play_time_division", reportedSegment.AnalyticsKey},
                { "build_dist", BuildDist },
                { "build_type", BuildType },
                { "game_version", Application.version },
            };
            AnalyticsEvent.Custom("time_spent", data);
        }

        /// <summary>
        /// A play mode's analytics key paired with its persisted minute counter.
        /// </summary>
        private interface IPlayTimeDivisionSegment
        {
            string AnalyticsKey { get; }
            int PlayTime { get; set; }
        }

        private class TimetablePlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => ("play-timetable");
            public int PlayTime {
                get => PlayerSettings.GetTimetablePlayTime();
                set => PlayerSettings.SetTimetablePlayTime(value);
            }
        }

        private class EndlessPlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => ("play-endless");
            public int PlayTime {
                get => PlayerSettings.GetEndlessPlayTime();
                set => PlayerSettings.SetEndlessPlayTime(value);
            }
        }

        private class WavesPlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => "play-waves";
            public int PlayTime {
                get => PlayerSettings.GetWavesPlayTime();
                set => PlayerSettings.SetWavesPlayTime(value);
            }
        }

        private class EditorPlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => ("editor");
            public int PlayTime {
                get => PlayerSettings.GetEditorTime();
                set => PlayerSettings.SetEditorTime(value);
            }
        }

        /// <summary>
        /// Picks the counter from the mode and, in Play, the level's scoring model: Score maps to
        /// timetable, Economy to endless, RushHour to waves, and the Editor mode to editor time;
        /// other combinations are not counted. It reads, increments and stores the counter, and
        /// returns the segment only on a multiple of 60: a stored 119 becomes 120 and is reported,
        /// 120 becomes 121 and is not.
        /// </summary>
        private IPlayTimeDivisionSegment IncrementPlayTime()
        {
            var reportedSegment = Deps.CurrentMode switch {
                GameMode.Play => Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel switch {
                    ScoringModel.Score => (IPlayTimeDivisionSegment) new TimetablePlayTime(),
                    ScoringModel.Economy => new EndlessPlayTime(),
                    ScoringModel.RushHour => new WavesPlayTime(),
                    _ => null,
                },
                GameMode.Editor => new EditorPlayTime(),
                _ => null,
            };

            if (reportedSegment == null)
            {
                return null;
            }

            var stat = reportedSegment.PlayTime;
            stat++;
            reportedSegment.PlayTime = stat;
            if (stat % TimeTrackingUnit != 0)
            {
                return null;
            }

            return reportedSegment;
        }

        /// <summary>
        /// Shared handler for the primary, secondary and middle actions; the callback context is
        /// not used.
        /// </summary>
        private void RegisterInteraction(InputAction.CallbackContext obj)
        {
            wasRecentInteraction = true;
        }

        /// <summary>
        /// Starts from EventData, so the game time is included, then adds the research name and how
        /// many research items are now researched in total; the event is sent as a first
        /// interaction named ResearchComplete.
        /// </summary>
        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (!SendEvents)
            {
                return;
            }

            var data = this.EventData;
            data["research"] = researchItem.Research.ToString();
            data["researchedCount"] = Deps.ResearchController.ResearchItems.Count(item => item.Researched);
            AnalyticsEvent.FirstInteraction("ResearchComplete", data);
        }

        private void LevelStarted(object[] args)
        {
            // The event's first argument must be the started Level.
            var level = (Level.Level) args[0];
            // The name and model are stored even in debug builds, so save snapshots and the later
            // handlers have them; an empty name suppresses this and later level events.
            currentLevel = level.LevelDefinition.Name;
            currentLevelScoringModel = level.LevelDefinition.ScoringModel;

            var data = new Dictionary<string, object>
            {
                {"game_version", Application.version},
            };

            if (SendEvents && !String.IsNullOrEmpty(currentLevel))
            {
                AnalyticsEvent.LevelStart(currentLevel, data);
            }
        }

        /// <summary>
        /// Handles level completion; only the score field depends on the scoring model stored at
        /// level start.
        /// </summary>
        private void LevelCompleted(object[] args)
        {
            var data = new Dictionary<string, object>();
            // Only Score levels include a score. Other models send an empty payload.
            if (currentLevelScoringModel == ScoringModel.Score)
            {
                data.Add("score", IncreasingScore.Score);
            }
            if (SendEvents && !String.IsNullOrEmpty(currentLevel))
            {
                AnalyticsEvent.LevelComplete(currentLevel, data);
            }

            // Clearing the name stops CycleReportReady and a second completion or failure from
            // reporting for a level that has ended.
            currentLevel = null;
        }

        /// <summary>
        /// Reports the latest economy cycle as a LevelUp event with the cycle number and its
        /// operational turnover as endlessScore, only while a named level is running with the
        /// economy enabled and at least one cycle recorded.
        /// </summary>
        private void CycleReportReady()
        {
            if (!SendEvents)
            {
                return;
            }

            if (String.IsNullOrEmpty(currentLevel))
            {
                return;
            }

            var wallet = Deps.GameControllers.Wallet;

            if (!wallet.EconomyEnabled)
            {
                return;
            }

            if (wallet.CycleBalancesHistory.Count == 0)
            {
                return;
            }

            // The history's last entry is the cycle just reported.
            var cycleBalance = wallet.CycleBalancesHistory.Last();
            var data = new Dictionary<string, object>
            {
                {"cycle", cycleBalance.Cycle},
                {"endlessScore", cycleBalance.OperationalTurnover}
            };

            AnalyticsEvent.LevelUp(currentLevel, data);
        }

        public void SendFirstActionAfterStart(FirstActionAfterStart action)
        {
            if (!SendEvents || firstActionAfterStartSent)
            {
                return;
            }

            // Set before sending, so every later call returns early.
            firstActionAfterStartSent = true;

            var data = new Dictionary<string, object>
            {
                { "action", action.ToString() },
                { "build_dist", BuildDist },
                { "build_type", BuildType },
            };
            AnalyticsEvent.Custom("first_action_after_start", data);
        }

        public void SendTutorialStep(string tutorialId, int step)
        {
            if (!SendEvents)
            {
                return;
            }

            // Unity's TutorialStep takes the step index first and the tutorial id second.
            AnalyticsEvent.TutorialStep(step, tutorialId);
        }

        public void SendStoryStep(string chapterName)
        {
            if (!SendEvents)
            {
                return;
            }

            var data = new Dictionary<string, object>
            {
                { "chapter_name", chapterName},
                { "build_dist", BuildDist },
                { "build_type", BuildType },
            };
            AnalyticsEvent.Custom("story_step", data);
        }

        /// <summary>
        /// Reports a level whose coach yard station differs between two lookup methods, with both
        /// station names; unlike the other senders it has no SendEvents check, so it also sends in
        /// debug builds.
        /// </summary>
        public void SendCoachYardMisplacedWarning(Level.Level level, Station byOldMethod, Station byNewMethod)
        {
            var data = new Dictionary<string, object>
            {
                { "level_uuid", level.LevelDefinition.Uuid},
                { "level_name", level.LevelDefinition.Name},
                { "station_by_old_method", byOldMethod.Name},
                { "station_by_new_method", byNewMethod.Name},
            };
            AnalyticsEvent.Custom("coachyard_misplaced", data);
        }

        /// <summary>
        /// Sends a LevelFail event without payload for the level named at start, then clears the
        /// name as LevelCompleted does.
        /// </summary>
        private void LevelFailed(object[] args)
        {
            if (SendEvents && !String.IsNullOrEmpty(currentLevel))
            {
                AnalyticsEvent.LevelFail(currentLevel);
            }

            currentLevel = null;
        }

        public void SendFirstInteraction(string actionId)
        {
            if (!SendEvents)
            {
                return;
            }

            // Only the action id is sent; no game time or build fields are attached.
            AnalyticsEvent.FirstInteraction(actionId);
        }

    }
}
