/*
 * Measures a wait in game time, made of a main wait plus an extra wait after the previous chapter,
 * and can be paused without losing progress. Update must be called regularly: it records when
 * waiting began and computes the trigger time, and ShouldActivate compares the current game time
 * with that trigger. TimeSpan.Zero doubles as "not set" for the start and trigger times. The saved
 * state keeps only the waits, the start time and the pause flag, so the trigger is computed again
 * after loading.
 */
using System;
using Game.Context;

namespace Game.Story
{
    public class Timer
    {
        private TimeSpan timeToTrigger;

        private TimeSpan timeToWait;
        private TimeSpan timeToWaitAfterPreviousChapter;
        private TimeSpan timeWhenStartedWaiting;
        private TimeSpan timeWaited;
        private bool isPaused;

        public Timer(TimeSpan timeToWait = default, TimeSpan timeToWaitAfterPreviousChapter = default)
        {
            this.timeToWait = timeToWait;
            this.timeToWaitAfterPreviousChapter = timeToWaitAfterPreviousChapter;
        }

        /// <summary>
        /// With both waits zero the timer is ready at once. Otherwise it is ready only after Update
        /// has set a trigger time and game time has reached it.
        /// </summary>
        public bool ShouldActivate =>
            (timeToWait == TimeSpan.Zero && timeToWaitAfterPreviousChapter == TimeSpan.Zero) ||
            (Ctx.Deps.GameControllers.TimeController.CurrentTime >= timeToTrigger && timeToTrigger > TimeSpan.Zero);

        public void Update()
        {
            // While paused, the trigger time is cleared and the time already waited is kept, so
            // the target is worked out again on resume.
            if (isPaused)
            {
                if (timeWhenStartedWaiting != TimeSpan.Zero)
                {
                    // On the first paused update, or for a paused timer just loaded (timeWaited is
                    // not saved), the wait so far is taken from the start time.
                    if (timeToTrigger != TimeSpan.Zero || timeWaited == TimeSpan.Zero)
                        timeWaited = Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(timeWhenStartedWaiting);
                    timeWhenStartedWaiting = Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(timeWaited);
                }
                timeToTrigger = TimeSpan.Zero;

                return;
            }

            if (timeWhenStartedWaiting == TimeSpan.Zero)
                timeWhenStartedWaiting = Ctx.Deps.GameControllers.TimeController.CurrentTime;

            // Example: waits of 10 s and 5 s, started at 100 s and paused from 104 s until 120 s,
            // keep 4 s waited, so the trigger becomes 120 + 10 − 4 + 5 = 131 s. Once the main wait
            // has fully elapsed, only the extra wait is added.
            if (timeToTrigger == TimeSpan.Zero)
            {
                timeWaited = Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(timeWhenStartedWaiting);

                timeToTrigger =
                    Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(timeWhenStartedWaiting) >= timeToWait
                        ? Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(timeToWaitAfterPreviousChapter)
                        : Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(timeToWait).Subtract(timeWaited).Add(
                            timeToWaitAfterPreviousChapter);
            }
        }
        
        /// <summary>
        /// The new waits are used only when the trigger is next computed, that is after a Reset or
        /// a pause.
        /// </summary>
        public void Adjust(TimeSpan timeToWait, TimeSpan timeToWaitAfterPreviousChapter)
        {
            this.timeToWait = timeToWait;
            this.timeToWaitAfterPreviousChapter = timeToWaitAfterPreviousChapter;
        }

        public void Resume()
        {
            isPaused = false;
        }

        public void Pause()
        {
            isPaused = true;
        }

        /// <summary>
        /// The waits and the pause flag are kept; the next unpaused Update starts waiting again
        /// from the current time.
        /// </summary>
        public void Reset()
        {
            timeToTrigger = TimeSpan.Zero;
            timeWaited = TimeSpan.Zero;
            timeWhenStartedWaiting = TimeSpan.Zero;
        }

        public SavedTimerState GetSavedState() => new(this);

        [Serializable]
        public class SavedTimerState
        {
            private TimeSpan timeToWait;
            private TimeSpan timeToWaitAfterPreviousChapter;
            private TimeSpan timeWhenStartedWaiting;
            private bool isPaused;

            private SavedTimerState()
            {
            }

            public SavedTimerState(Timer item)
            {
                timeToWait = item.timeToWait;
                timeToWaitAfterPreviousChapter = item.timeToWaitAfterPreviousChapter;
                timeWhenStartedWaiting = item.timeWhenStartedWaiting;
                isPaused = item.isPaused;
            }

            public Timer Load()
            {
                return new Timer(timeToWait, timeToWaitAfterPreviousChapter)
                {
                    timeWhenStartedWaiting = timeWhenStartedWaiting,
                    isPaused = isPaused
                };
            }
        }
    }
}
