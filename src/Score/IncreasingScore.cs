/*
 * Keeps the level score while scoring is on. Enable subscribes handlers to event-manager events
 * and Disable removes them, so the two must be called in pairs. Each station visit adds a stop
 * score of up to 10, reduced for lateness and for the wrong platform. Signal stops, braking at
 * signals, run-throughs and entering occupied segments subtract fixed penalties. Every change
 * shows a floating scroll text, and each penalty is appended to the log that the victory screen
 * and SavedScore read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Controller;
using Game.Hud;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Score {
    public class IncreasingScore : AbstractController {
        [System.Serializable]
        public class SavedScore {
            private readonly int score;
            private readonly int stopCount;
            private readonly List<PenalizationLogEntry> penalizationLogEntries;

            public SavedScore(IncreasingScore increasingScore) {
                score = increasingScore.Score;
                stopCount = increasingScore.stopCount;
                // PenalizationLog returns a copy, so the saved list is separate from the live one.
                penalizationLogEntries = increasingScore.PenalizationLog;
            }

            private SavedScore() {
            }

            /// <summary>
            /// Log entries are appended to whatever the target already holds; nothing is cleared
            /// here. A null list, as left by the parameterless constructor, is skipped.
            /// </summary>
            public void Load(IncreasingScore increasingScore) {
                increasingScore.Score = score;
                increasingScore.stopCount = stopCount;
                if (penalizationLogEntries != null) {
                    increasingScore.penalizationLog.AddRange(penalizationLogEntries);
                }
            }
        }

        /// <summary>
        /// Points for each scheduled stop before deductions. Each minute late costs
        /// StopDelayPenalty, so 10 - 5 × 2 = 0 means 5 or more minutes late scores nothing.
        /// </summary>
        private const int BaseStopScore = 10;
        private const int StopDelayPenalty = 2;
        private const int StopAtSignalPenalty = 2;
        private const int BrakeAtSignalPenalty = 1;
        private const int RunThroughPenalty = 1;
        private const int InvalidPathPenalty = 2;
        private const int BadPlatformPenalty = 1;
        private const int StopMissedPenalty = 10;
        public ScrollText ScrollTextPrefab;

        /// <summary>
        /// Only TrainVisitLogged checks this flag; the other handlers run only while Enable has
        /// them subscribed.
        /// </summary>
        public bool ScoringEnabled;
        public int Score { get; private set; }
        private int perfectScore;
        private int stopCount;
        private List<PenalizationLogEntry> penalizationLog = new List<PenalizationLogEntry>();
        public CachedLocalizedString LsDelay;
        public CachedLocalizedString LsBadPlatform;
        public CachedLocalizedString LsStopAtSignal;
        public CachedLocalizedString LsBrakeAtSignal;
        public CachedLocalizedString LsRunThrough;
        public CachedLocalizedString LsInvalidPath;

        /// <summary>
        /// Builds a new list on every access, so callers cannot change the internal log.
        /// </summary>
        public List<PenalizationLogEntry> PenalizationLog => new List<PenalizationLogEntry>(penalizationLog);

        /// <summary>
        /// Clears the log but leaves stopCount and perfectScore as they were.
        /// </summary>
        public void InitScore(int score) {
            Score = score;
            penalizationLog.Clear();
        }

        public void Enable(int perfectScore) {
            ScoringEnabled = true;
            // The return values are discarded here; each cached string is requested once before
            // any handler can fire.
            LsInvalidPath.GetLocalizedString();
            LsDelay.GetLocalizedString();
            LsBadPlatform.GetLocalizedString();
            LsStopAtSignal.GetLocalizedString();
            LsBrakeAtSignal.GetLocalizedString();
            LsRunThrough.GetLocalizedString();
            this.perfectScore = perfectScore;
            stopCount = 0;
            Deps.EventManager.StartListening(Deps.EventManager.StationVisitLogged, TrainVisitLogged);
            Deps.EventManager.StartListening(Deps.EventManager.TrainStoppedAtSemaphore, TrainStoppedAtSignal);
            // This is a plain C# event, so calling Enable twice without Disable adds the handler
            // twice and doubles the penalty.
            Deps.EventManager.TrainStopReasonsChanged += TrainStopReasonsChanged;
            Deps.EventManager.StartListening(Deps.EventManager.RunThrough, RunThrough);
            Deps.EventManager.StartListening(Deps.EventManager.OccupiedSegmentEntered, OccupiedSegmentEntered);
        }

        public void Disable() {
            ScoringEnabled = false;
            Deps.EventManager.StopListening(Deps.EventManager.StationVisitLogged, TrainVisitLogged);
            Deps.EventManager.StopListening(Deps.EventManager.TrainStoppedAtSemaphore, TrainStoppedAtSignal);
            Deps.EventManager.TrainStopReasonsChanged -= TrainStopReasonsChanged;
            Deps.EventManager.StopListening(Deps.EventManager.RunThrough, RunThrough);
            Deps.EventManager.StopListening(Deps.EventManager.OccupiedSegmentEntered, OccupiedSegmentEntered);
        }

        /// <summary>
        /// Level completion is reported and the score stored only when a current level exists. The
        /// dialog is shown in either case, and the null-conditional call skips it if CreateCustom
        /// returns null.
        /// </summary>
        public void ShowVictoryScreen() {
            if (Deps.LevelController.CurrentLevel != null) {
                Deps.EventManager.TriggerEvent(Deps.EventManager.LevelCompleted, new object[] {Deps.LevelController.CurrentLevel});
                var level = Deps.LevelController.CurrentLevel.LevelDefinition;
                StorageController.SubmitScore(level, null, Score);
                Deps.StorageController.FlagFinished(level, null);
            }
            var dialog = ModalDialogUiController.CreateCustom<VictoryScreen>();
            dialog?.Show(Score, perfectScore, PenalizationLog);
        }

        private void OccupiedSegmentEntered(object[] arg) {
            // Events with fewer than two arguments are ignored; otherwise argument 0 must be a
            // train and argument 1 a semaphore.
            if (arg.Length < 2) {
                return;
            }

            var train = (Train.Train) arg[0];
            var semaphore = (Semaphore) arg[1];
            var message = $"-{InvalidPathPenalty} <size=80%>({LsInvalidPath.GetLocalizedString()})</size>";
            AddScore(train,-InvalidPathPenalty, message, ScrollText.Type.Alert,  LsInvalidPath.GetLocalizedString(), semaphore.FriendlyName);
        }

        private void TrainStoppedAtSignal(object[] arg) {
            if (arg.Length < 2) {
                return;
            }

            var train = (Train.Train) arg[0];
            var semaphore = (Semaphore) arg[1];
            // No penalty goes to trains exempt from braking penalties, trains that have finished
            // their schedule, or trains also held for a station stop.
            if (train == null || train.NoBrakingPenalization || train.FinishedSchedule || train.StopReasons.Contains(StopReason.Station)) {
                return;
            }

            var message = $"-{StopAtSignalPenalty} <size=80%>({LsStopAtSignal.GetLocalizedString()})</size>";
            AddScore(train,-StopAtSignalPenalty, message, ScrollText.Type.Alert, LsStopAtSignal.GetLocalizedString(), semaphore.FriendlyName);
        }

        private void RunThrough(object[] args) {
            // Argument 0 is a switch and argument 1 the train; the message appears at the switch,
            // not at the train.
            var semaphore = (Switch) args[0];
            var train = (Train.Train) args[1];
            if (semaphore == null) {
                return;
            }

            var message = $"-{RunThroughPenalty} <size=80%>({LsRunThrough.GetLocalizedString()})</size>";
            AddScore(semaphore, train, -RunThroughPenalty, message, ScrollText.Type.Alert, LsRunThrough.GetLocalizedString());
        }


        /// <summary>
        /// Penalizes only the change into a signal stop: the train was not held by a signal before,
        /// is now, and the signal differs from the previous one. Example: old reasons {Station},
        /// new reasons {Semaphore}, a different signal and a non-exempt train lead to
        /// TryAddBrakeAtSignalPenalty on train.StoppingAt.
        /// </summary>
        private void TrainStopReasonsChanged(Train.Train train, ISet<StopReason> oldStopReason, bool sameSignalAsBefore) {
            if (oldStopReason.Contains(StopReason.Semaphore)) {
                return;
            }

            if (!train.StopReasons.Contains(StopReason.Semaphore)) {
                return;
            }

            if (sameSignalAsBefore) {
                return;
            }

            if (train == null || train.NoBrakingPenalization || train.FinishedSchedule || train.StopReasons.Contains(StopReason.Station)) {
                return;
            }

            TryAddBrakeAtSignalPenalty(train, train.StoppingAt);
        }

        /// <summary>
        /// When the signal's auto-route queue is not empty, the decision waits one physics step.
        /// The deferred call passes true, so it cannot defer again.
        /// </summary>
        private void TryAddBrakeAtSignalPenalty(Train.Train train, Semaphore semaphore, bool singleFrameStopChecked = false) {
            if (!singleFrameStopChecked && semaphore.AutoRouteQueue.Count > 0) {
                // If it is stopping due to being the target of an auto route, make sure it stays in
                // the stopping state for a frame. Deem only then whether the train is stopping at the
                // signal obeying the rules or not. It can be that another auto route starts before
                // this train has the chance to actually head towards the target, even if it is an
                // overtaking route
                StartCoroutine(SingleFrameStopCheck(train, semaphore));
                return;
            }

            var message = $"-{BrakeAtSignalPenalty} <size=80%>({LsBrakeAtSignal.GetLocalizedString()})</size>";
            AddScore(train,-BrakeAtSignalPenalty, message, ScrollText.Type.Warning, LsBrakeAtSignal.GetLocalizedString(), semaphore.FriendlyName);
        }

        private IEnumerator SingleFrameStopCheck(Train.Train train, Semaphore semaphore) {
            // After one fixed update, the penalty is dropped if the train is no longer held by a
            // signal or if the signal's state is Allocated.
            yield return new WaitForFixedUpdate();
            if (!train.StopReasons.Contains(StopReason.Semaphore)) {
                yield break;
            }

            if (semaphore.AllocationState == Node.State.Allocated) {
                yield break;
            }
            TryAddBrakeAtSignalPenalty(train, semaphore, true);
        }

        /// <summary>
        /// Node variant: shows the message at the node's board position and logs the node's
        /// friendly name as extra info.
        /// </summary>
        private void AddScore(Node node, Train.Train train, int score, string message, ScrollText.Type type, string penalizationType) {
            StartCoroutine(NewMessage(node, message, type));
            AddScore(score, penalizationType, train, node.FriendlyName);
        }

        /// <summary>
        /// Train variant: shows the message at the centre of the train's board bounds.
        /// </summary>
        private void AddScore(Train.Train train, int score, string message, ScrollText.Type type, string penalizationType, string additionalInfo) {
            StartCoroutine(NewMessage(train.BoardTrain.GetBounds().center, message, type));
            AddScore(score, penalizationType, train, additionalInfo);
        }

        /// <summary>
        /// Signal, run-through and occupied-segment penalties all end here. Score changes by the
        /// negative amount, and a log entry records the current game time, the train's reporting
        /// number and that amount.
        /// </summary>
        private void AddScore(int score, string penalizationType, Train.Train train, string additionalInfo = null) {
            Score += score;
            penalizationLog.Add(new PenalizationLogEntry(penalizationType, Deps.GameControllers.TimeController.CurrentTime, train.ReportingNumber,
                score, additionalInfo));
        }


        /// <summary>
        /// Prototype trains, and trains with no scheduled last station, are not scored; the visit
        /// itself is read from train.LastVisited.
        /// </summary>
        private void TrainVisitLogged(object[] args) {
            var train = (Train.Train) args[0];
            if (!ScoringEnabled) {
                return;
            }

            if (train.IsPrototype) {
                return;
            }

            var lastStationBySchedule = train.LastStationBySchedule();
            if (lastStationBySchedule == null) {
                return;
            }

            StartCoroutine(UpdateScore(train, train.LastVisited, lastStationBySchedule));
        }

        private IEnumerator UpdateScore(Train.Train train, StationVisit actualStop, StationVisit scheduledStop) {
            // Already includes the lateness deduction and is floored at 0.
            var stopScore = ComputeStopScore(train, actualStop, scheduledStop);

            var addition = "";

            // A score below 10 means the train arrived late. The delay text is filled
            // asynchronously with the minute count as its argument, and the coroutine waits for it
            // before logging.
            if (stopScore < BaseStopScore) {
                train.AllVisitsOnTime = false;
                string delay = "";
                LsDelay.FillLocalizedStringOnce(s => {
                    var sVal = s ?? "";
                    addition = sVal;
                    delay = sVal;
                }, MinutesDifference(train, actualStop, scheduledStop));
                yield return LsDelay.WaitForString();
                // Logs the deduction without the floor: 7 minutes late logs -14, while stopScore
                // is 0.
                penalizationLog.Add(new PenalizationLogEntry(delay, Deps.GameControllers.TimeController.CurrentTime, train.ReportingNumber,
                    -MinutesDifference(train, actualStop, scheduledStop) * StopDelayPenalty,
                    actualStop.Station.Name));
                LsDelay.ClearCache();
            }

            // A wrong platform costs 1 point on top of lateness. Example: 2 minutes late at the
            // wrong platform gives 10 - 4 - 1 = 5.
            var badPlatformPenalty = ComputeBadPlatformPenalty(train, actualStop, scheduledStop);
            if (badPlatformPenalty > 0) {
                stopScore -= badPlatformPenalty;
                if (!string.IsNullOrEmpty(addition)) {
                    addition += ", ";
                }

                var badPlatformText = LsBadPlatform.GetLocalizedString() ?? "";
                addition += badPlatformText;
                penalizationLog.Add(new PenalizationLogEntry(badPlatformText,
                    Deps.GameControllers.TimeController.CurrentTime, train.ReportingNumber, -BadPlatformPenalty, actualStop.Station.Name));
            }

            // Floored again because the platform deduction can push a score of 0 below zero.
            stopScore = System.Math.Max(0, stopScore);
            string scoreText;
            ScrollText.Type type;
            if (string.IsNullOrEmpty(addition)) {
                type = ScrollText.Type.Positive;
                scoreText = $"+{stopScore}";
            }
            else {
                // Integer division puts the threshold at 5: penalized stops scoring 0–4 get
                // Warning and 5–9 get Alert.
                type = stopScore < BaseStopScore / 2 ? ScrollText.Type.Warning : ScrollText.Type.Alert;
                scoreText = $"+{stopScore} <size=80%>({addition})</size>";
            }

            // Score and stopCount change only after this message coroutine has shown the text and
            // waited a frame.
            yield return NewMessage(actualStop.Platform.Connection, scoreText, type);

            Score += stopScore;
            stopCount++;
        }

        private static int ComputeBadPlatformPenalty(Train.Train train, StationVisit actualStop, StationVisit scheduledStop) {
            // No penalty when there is no scheduled platform, when the actual platform's
            // connection matches the scheduled one by name, or for non-stop and terminus visits.
            if (scheduledStop.Platform == null || actualStop.Platform.Connection.EqualsByName(scheduledStop.Platform.Connection) ||
                scheduledStop.NonStop || scheduledStop.Terminus) {
                return 0;
            }

            return BadPlatformPenalty;
        }

        /// <summary>
        /// Counts the whole minutes by which the actual From time falls after the scheduled one.
        /// The cast truncates, so 2.9 minutes gives 2, and early arrivals give 0.
        /// </summary>
        private static int MinutesDifference(Train.Train train, StationVisit actualStop, StationVisit scheduledStop) {
            var fromReal = scheduledStop.From;
            if (StopOverMidnight(train, scheduledStop)) {
                fromReal += System.TimeSpan.FromDays(1);
            }

            var scheduleDiff = (int) actualStop.From.Subtract(fromReal).TotalMinutes;
            scheduleDiff = scheduleDiff <= 0 ? 0 : scheduleDiff;
            return scheduleDiff;
        }

        // Since 7 am and 7 pm looks nearly the same on display, stopping train over midnight is fairly common source of user's mistakes
        // So we try to detect it and count the departure time (from) correctly even if it goes "back in time" over midnight
        private static bool StopOverMidnight(Train.Train train, StationVisit scheduledVisit) {
            // Walks the schedule from the first visit. Returns true if, at or before the target
            // visit, a visit's From is earlier than the one before it. Example: for visits at
            // 23:40, 23:55 and 00:10, the target 00:10 gives true and the target 23:55 gives
            // false. The first visit, or a target that is never reached, gives false.
            var previous = train.FirstScheduled;
            if (previous == scheduledVisit) {
                return false;
            }

            foreach (var scheduled in train.ScheduledVisits.Skip(1)) {
                if (scheduled.From < previous.From) {
                    return true;
                }

                if (scheduled == scheduledVisit) {
                    return false;
                }

                previous = scheduled;
            }

            return false;
        }


        private static int ComputeStopScore(Train.Train train, StationVisit actualStop, StationVisit scheduledStop) {
            var stopScore = BaseStopScore;

            // Calculate SCORE based on difference of the arrival to the station vs schedule
            var scheduleDiff = MinutesDifference(train, actualStop, scheduledStop);
            // Example: 3 minutes late gives 10 - 3 × 2 = 4; results below zero become 0.
            stopScore -= scheduleDiff * StopDelayPenalty;

            return stopScore > 0 ? stopScore : 0;
        }


        private IEnumerator NewMessage(Node targetNode, string message, ScrollText.Type type = ScrollText.Type.Default) {
            // Converts the node to its board position and hands the message to the position
            // overload.
            yield return NewMessage(targetNode.GetBoardNode().GetPosition(), message, type);
        }

        private IEnumerator NewMessage(Vector3 position, string message, ScrollText.Type type = ScrollText.Type.Default) {
            // The text appears at once; the yield only adds a one-frame wait for callers that wait
            // on this coroutine.
            ScrollText.ShowText(ScrollTextPrefab, message, position, type);

            yield return null;
        }
    }
}
