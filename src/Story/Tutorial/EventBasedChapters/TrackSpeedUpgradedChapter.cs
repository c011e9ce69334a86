/*
 * Plays the track_speed_upgraded narration once a MultipleTrackSpeedUpgradesTrigger built from the
 * given Timer fires, and saves that trigger's state with the chapter. The public constructor
 * installs the trigger. On save, the nested state copies the trigger's own state. Load rebuilds
 * the chapter from an empty instance.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// One-off note played once the player has upgraded track speed several times.
    /// </summary>
    public class TrackSpeedUpgradedChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public TrackSpeedUpgradedChapter(Timer timer)
        {
            SetTrigger(new MultipleTrackSpeedUpgradesTrigger(timer));
        }

        /// <summary>
        /// Used only by Load; the trigger comes back from the saved state through LoadBase.
        /// </summary>
        private TrackSpeedUpgradedChapter()
        {
        }

        protected override bool OnTrigger(object context)
        {
            // Accepts every context, so this chapter adds no condition of its own beyond the
            // trigger firing.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("track_speed_upgraded").Immediately());
            trigger.Clear();
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new TrackSpeedUpgradedChapterState(this);
        }

        [Serializable]
        public class TrackSpeedUpgradedChapterState : TriggerBasedChapterState
        {
            private TrackSpeedUpgradedChapterState(){}

            public TrackSpeedUpgradedChapterState(TrackSpeedUpgradedChapter item) : base(item)
            {
                // The cast assumes the chapter still holds the MultipleTrackSpeedUpgradesTrigger
                // set by the public constructor; any other trigger type would throw
                // InvalidCastException here.
                trigger = new MultipleTrackSpeedUpgradesTrigger.MultipleTrackSpeedUpgradesTriggerState(
                    (MultipleTrackSpeedUpgradesTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new TrackSpeedUpgradedChapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
