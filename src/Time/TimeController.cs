/*
 * Keeps the game clock. Each FixedUpdate advances CurrentTime by the frame step times the
 * effective speed, and advances RealPlayTime by the unscaled step while not paused. The effective
 * speed combines the selected multiplier, the Paused and Stopped flags and an optional cap. On
 * endless levels, once ResetTime or Load has set a next cycle boundary, crossing it moves the
 * cycle start forward one period, fires a cycle-finished event and can update an achievement stat.
 * SavedTimeController copies the clock and cycle state out and back in.
 */
using System;
using Game.Achievements;
using Game.Context;
using Game.Controller;
using FMODUnity;
using UnityEngine;

namespace Game.Time {
    public class TimeController : AbstractController, ITimeController {
        public const int PauseMultiplier = 0;
        public const int TimeNormalMultiplier = 1;
        public const int TimeFastMultiplier = 5;
        public const int Time15Multiplier = 15;
        public const int TimeFasterMultiplier = 25;

        public GameController GameController;

        public EventReference CycleSoonSound;
        public EventReference CycleSound;

        private TimeSpan cycleSounded;
        private int timeMultiplier = TimeNormalMultiplier;
        private int previousMultiplier;
        private TimeSpan firstCycleStart;
        /// <summary>
        /// The boundary that FixedUpdate waits for; while it is zero, cycle handling is skipped.
        /// </summary>
        private TimeSpan nextCycle;

        public TimeSpan CurrentTime { get; private set; }

        public TimeSpan RealPlayTime { get; private set; }

        public int TimeMultiplier {
            // Stopped or Paused force 0. Otherwise the selected multiplier is capped by
            // TimeSpeedConstraint, or by 25 when no cap is set. Example: a cap of 5 with 15
            // selected gives 5, and a cap of 0 gives 0, so IsTimeRunning then reports false.
            get => Stopped || Paused ? PauseMultiplier : Math.Min(TimeSpeedConstraint ?? TimeFasterMultiplier, timeMultiplier);
        }

        /// <summary>
        /// Inside FixedUpdate, Unity's deltaTime returns the fixed step, so a 0.02 step at speed 5
        /// adds 0.1 game seconds.
        /// </summary>
        public float TimeDelta => TimeMultiplier * UnityEngine.Time.deltaTime;

        private int? timeSpeedConstraint;

        public TimeSpan CyclePeriod { get; private set; }

        public TimeSpan CurrentCycleStart { get; private set; }

        /// <summary>
        /// Counts cycles from firstCycleStart, starting at 1. With a one-hour period and a cycle
        /// start three hours after the first start, ceil(3) + 1 gives 4. When the cycle start lies
        /// one period before the first start, as after a mid-hour ResetTime, it gives 0.
        /// </summary>
        public int CurrentCycleOrdinal => (int)Math.Ceiling((CurrentCycleStart - firstCycleStart).TotalMilliseconds / CyclePeriod.TotalMilliseconds) + 1;

        public bool Paused { get; set; }
        public bool Stopped { get; set; }

        public int? TimeSpeedConstraint {
            get => timeSpeedConstraint;
            set => timeSpeedConstraint = value;
        }

        protected override void FixedUpdate() {
            base.FixedUpdate();
            if (Stopped) {
                return;
            }

            if (!Paused) {
                // Only the Paused flag stops real play time, so it keeps counting while TimeZero
                // holds the speed at zero.
                RealPlayTime = RealPlayTime.Add(TimeSpan.FromSeconds(UnityEngine.Time.deltaTime));
            }

            CurrentTime = CurrentTime.Add(TimeSpan.FromSeconds(TimeDelta));

            // A null level or definition skips cycle handling.
            if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition?.Endless == true && !nextCycle.Equals(TimeSpan.Zero)) {
                if (CurrentTime > nextCycle) {
                    // No sound plays for the boundary that ResetTime placed after a mid-hour
                    // start, where nextCycle equals firstCycleStart.
                    if (nextCycle != firstCycleStart) {
                        RuntimeManager.PlayOneShot(CycleSound);
                    }

                    CurrentCycleStart = nextCycle;
                    nextCycle = nextCycle.Add(CyclePeriod);
                    Deps.EventManager.TriggerTimeCycleFinished();
                    // The stat receives the number of completed cycles, which is the ordinal of
                    // the cycle now starting minus one.
                    if (Deps.LevelController.CurrentLevel.LevelDefinition.LevelCategory == Level.LevelCategory.Endless) {
                        Ctx.Deps.AchievementController.UpdateStat(AchievementController.StatIdentifier.StatFinishEndlessCycles
                            , Achievements.IntStatVal.Of(CurrentCycleOrdinal - 1));
                    }
                }
            }
        }

        /// <summary>
        /// Snaps the cycle start to the whole hour of the initial time. Starting at 08:00 with a
        /// one-hour period gives a first start of 08:00 and a next boundary of 09:00; crossing
        /// 09:00 plays the sound and the ordinal becomes 2. Starting at 08:30 makes 09:00 both the
        /// first start and the next boundary, so crossing it plays no sound and the stat records 0
        /// completed cycles.
        /// </summary>
        public void ResetTime(TimeSpan initialTime, TimeSpan cyclePeriod) {
            this.Stopped = false;
            RealPlayTime = TimeSpan.Zero;
            CurrentTime = initialTime;
            CyclePeriod = cyclePeriod;
            CurrentCycleStart = new TimeSpan(CurrentTime.Days, CurrentTime.Hours, 0, 0);
            if (CurrentCycleStart == initialTime) {
                firstCycleStart = CurrentCycleStart;
                nextCycle = CurrentCycleStart.Add(CyclePeriod);
            } else {
                firstCycleStart = CurrentCycleStart.Add(CyclePeriod);
                nextCycle = firstCycleStart;
            }
        }

        public void ResetPlayTime() {
            RealPlayTime = TimeSpan.Zero;
        }

        public void SetTime(TimeSpan start) {
            CurrentTime = start;
        }

        public bool IsTimeRunning() {
            return TimeMultiplier > PauseMultiplier;
        }

        /// <summary>
        /// Tests the raw selection, not TimeMultiplier. Restoring the previous speed fires no
        /// speed-changed event.
        /// </summary>
        public void ToggleTimeZero() {
            if (timeMultiplier == PauseMultiplier) {
                timeMultiplier = previousMultiplier;
            } else {
                TimeZero();
            }
        }

        /// <summary>
        /// Stores the current selection before zeroing so that ToggleTimeZero can return to it.
        /// </summary>
        public void TimeZero() {
            if (Paused) {
                return;
            }

            previousMultiplier = timeMultiplier;
            timeMultiplier = PauseMultiplier;
        }

        /// <summary>
        /// Each speed setter is ignored while Paused. Otherwise it fires the speed-changed event
        /// with a number from 1 to 4 and the new multiplier.
        /// </summary>
        public void TimeNormal() {
            if (Paused) {
                return;
            }

            timeMultiplier = TimeNormalMultiplier;
            Deps.EventManager.TriggerTimeSpeedChanged(1, TimeNormalMultiplier);
        }

        public void Time5() {
            if (Paused) {
                return;
            }

            timeMultiplier = TimeFastMultiplier;
            Deps.EventManager.TriggerTimeSpeedChanged(2, TimeFastMultiplier);
        }

        public void Time15() {
            if (Paused) {
                return;
            }

            timeMultiplier = Time15Multiplier;
            Deps.EventManager.TriggerTimeSpeedChanged(3, Time15Multiplier);
        }

        public void Time25() {
            if (Paused) {
                return;
            }

            timeMultiplier = TimeFasterMultiplier;
            Deps.EventManager.TriggerTimeSpeedChanged(4, TimeFasterMultiplier);
        }

        public void PauseTime() {
            Paused = true;
        }

        public void ResumeTime() {
            Paused = false;
        }

        public void Clear() {
            Stopped = false;
            TimeSpeedConstraint = null;
            TimeNormal();
        }

        /// <summary>
        /// Rounds time + offset up to a whole minute. For a non-negative sum, 10:20:30 becomes
        /// 10:21:00, and 10:59:30 becomes 11:00:00 because the TimeSpan constructor carries 60
        /// minutes into the hour. A sum that already falls on a minute is returned unchanged.
        /// </summary>
        public static TimeSpan CeilToNextMinute(TimeSpan time, TimeSpan offset) {
            var result = time + offset;
            if (result >= TimeSpan.Zero) {
                if (result.Seconds == 0 && result.Milliseconds == 0) {
                    return result;
                }
                else {
                    return new TimeSpan(result.Days, result.Hours, result.Minutes + 1, 0);
                }
            } else {
                if (result.Seconds == 0 && result.Milliseconds == 0) {
                    return new TimeSpan(result.Days, result.Hours, result.Minutes + 1, 0);
                }
                else {
                    return new TimeSpan(result.Days, result.Hours, result.Minutes, 0);
                }               
            }
        }

        [Serializable]
        public class SavedTimeController {

            private readonly TimeSpan currentTimeOfDay;
            private readonly TimeSpan realPlaytime;
            private readonly TimeSpan? currentCycleStart;
            private readonly TimeSpan? firstCycleStart;
            private readonly TimeSpan? cyclePeriod;
            private readonly TimeSpan? cycleSounded;

            public TimeSpan InGameTime => currentTimeOfDay;

            private SavedTimeController() {
            }

            public SavedTimeController(TimeController timeController) {
                currentTimeOfDay = timeController.CurrentTime;
                realPlaytime = timeController.RealPlayTime;
                currentCycleStart = timeController.CurrentCycleStart;
                firstCycleStart = timeController.firstCycleStart;
                cyclePeriod = timeController.CyclePeriod;
                cycleSounded = timeController.cycleSounded;
            }

            /// <summary>
            /// Restores only the clock and cycle fields; speed, Paused and Stopped stay as they
            /// are. A missing value falls back to the controller's current one, or, for the cycle
            /// start, to the whole hour of the saved time.
            /// </summary>
            public void Load(TimeController timeController) {
                timeController.CurrentTime = currentTimeOfDay;
                timeController.RealPlayTime = realPlaytime;
                timeController.CurrentCycleStart = currentCycleStart ?? new TimeSpan(currentTimeOfDay.Days, currentTimeOfDay.Hours, 0, 0);
                timeController.CyclePeriod = cyclePeriod ?? timeController.CyclePeriod;
                timeController.firstCycleStart = firstCycleStart ?? timeController.firstCycleStart;
                // nextCycle is not saved; it is recomputed as one period after the restored cycle
                // start.
                timeController.nextCycle = timeController.CurrentCycleStart.Add(timeController.CyclePeriod);
                timeController.cycleSounded = cycleSounded ?? timeController.cycleSounded;
            }
        }
    }
}
