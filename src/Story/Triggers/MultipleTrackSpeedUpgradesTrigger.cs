/*
 * Counts track speed changes that go above the first listed speed and fires once the count reaches
 * a threshold, three by default. Counting happens even while the timer holds the trigger back, and
 * both count and threshold are saved with the base state.
 */
using Game.Context;
using Game.Contract;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Triggers
{
    public class MultipleTrackSpeedUpgradesTrigger : AbstractChapterTrigger<object>
    {
        [System.Serializable]
        public class MultipleTrackSpeedUpgradesTriggerState : SavedTriggerState
        {
            private readonly int numOfTrackUpdateTimesToActivate;
            private int numOfUpdateTimes;

            private MultipleTrackSpeedUpgradesTriggerState()
            {
            }

            public MultipleTrackSpeedUpgradesTriggerState(MultipleTrackSpeedUpgradesTrigger item) : base(item)
            {
                numOfTrackUpdateTimesToActivate = item.numOfTrackUpdateTimesToActivate;
                numOfUpdateTimes = item.numOfUpdateTimes;
            }
			
            public override AbstractChapterTrigger<object> Load()
            {
                MultipleTrackSpeedUpgradesTrigger item = new MultipleTrackSpeedUpgradesTrigger(null, numOfTrackUpdateTimesToActivate)
                {
                    numOfUpdateTimes = numOfUpdateTimes
                };
                LoadBase(item);
                return item;
            }
        }
        
        private readonly int numOfTrackUpdateTimesToActivate;

        private int numOfUpdateTimes;

        public MultipleTrackSpeedUpgradesTrigger(Timer timer = null, int numOfTrackUpdateTimesToActivate = 3)
            : base(timer)
        {
            this.numOfTrackUpdateTimesToActivate = numOfTrackUpdateTimesToActivate;
            Ctx.Deps.EventManager.TrackSpeedChanged += OnTrackSpeedChanged;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.TrackSpeedChanged -= OnTrackSpeedChanged;
        }

        private void OnTrackSpeedChanged(Railroad.Connection connection, int oldSpeed, int newSpeed)
        {
            if (HasBeenTriggered())
                return;

            // Any change to a speed above Connection.Speeds[0] counts, including a change between
            // two speeds that are both above it.
            if (newSpeed > Railroad.Connection.Speeds[0])
            {
                numOfUpdateTimes++;
            }

            // A null timer counts as ready; a timer reporting false stops here after the count was
            // already taken.
            if (Timer?.ShouldActivate == false)
                return;

            // The timer restarts on every event that gets this far, even when the count is still
            // short; with the default of 3, the first event that finds the timer ready after three
            // counted changes fires.
            ResetTimer();
            if (numOfUpdateTimes >= numOfTrackUpdateTimesToActivate)
                OnEventTriggered();
        }
    }
}
