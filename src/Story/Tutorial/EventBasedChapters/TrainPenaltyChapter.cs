/*
 * Plays one of two randomly chosen late-train narrations when the TrainScheduleFinishedTrigger
 * reports true, and stays reusable for only two plays. The private constructor registers the
 * narration keys. The public constructor chains to it and adds the trigger. OnActivate counts each
 * play, starts a narration and clears the trigger. The saved state keeps the play count and a
 * typed trigger state, and restores the count onto a chapter built with the private constructor.
 */
using Game.Narrations;
using Game.Story.Triggers;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class TrainPenaltyChapter : TriggerBasedChapter<bool>
    {
        private const int NumOfReuseTimes = 2;
        private readonly MultipleChapterNarrations narrations = new();
        private int numOfTimesPlayed;
        protected override bool DelayedActivationAllowed => false;
        /// <summary>
        /// With NumOfReuseTimes = 2: after 0 or 1 plays this is true; after the second activation,
        /// numOfTimesPlayed is 2 and it becomes false.
        /// </summary>
        public override bool Reusable => numOfTimesPlayed < NumOfReuseTimes;

        public TrainPenaltyChapter(Timer timer) : this()
        {
            SetTrigger(new TrainScheduleFinishedTrigger(timer));
        }

        /// <summary>
        /// Shared by both construction paths, so a loaded chapter gets the same two narration keys
        /// as a new one.
        /// </summary>
        private TrainPenaltyChapter()
        {
            narrations.WithNarration("train_late_no_points1");
            narrations.WithNarration("train_late_no_points2");
        }

        protected override bool OnTrigger(bool context)
        {
            // The trigger's bool context is the verdict itself; false, including default(bool),
            // means no activation.
            return context;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            numOfTimesPlayed++;
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration(), false).Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState() => new TrainPenaltyChapterState(this);

        [System.Serializable]
        public class TrainPenaltyChapterState : TriggerBasedChapterState
        {
            private int numOfTimesPlayed;

            private TrainPenaltyChapterState()
            {}

            public TrainPenaltyChapterState(TrainPenaltyChapter item) : base(item)
            {
                numOfTimesPlayed = item.numOfTimesPlayed;
                trigger = new TrainScheduleFinishedTrigger.TrainScheduleFinishedTriggerState((TrainScheduleFinishedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The object initializer sets the count after the private constructor runs and
                // before LoadBase.
                TrainPenaltyChapter item = new TrainPenaltyChapter
                {
                    numOfTimesPlayed = numOfTimesPlayed
                };
                LoadBase(item);
                return item;
            }
        }
    }
}
