/*
 * Repeatedly reminds the player about the coach-yard unlock through a TimerTrigger, until the
 * CoachYard research is done. OnTrigger blocks the chapter for good once that research exists.
 * After each activation, OnActivate clears the trigger and resets and re-adjusts its timer, so the
 * next reminder waits for a fresh period. The saved state stores the typed timer trigger state,
 * and Load starts from the private constructor, which sets no trigger.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class UnlockCoachYardNoteChapter : TriggerBasedChapter<object>
    {

        protected override bool DelayedActivationAllowed => false;
        /// <summary>
        /// Zero is the priority level returned for this chapter.
        /// </summary>
        public override int LevelOfPriority => 0;
        public override bool Reusable => true;

        public UnlockCoachYardNoteChapter(Timer timer)
        {
            SetTrigger(new TimerTrigger(timer));
        }
        
        private UnlockCoachYardNoteChapter(){}

        protected override bool OnTrigger(object context)
        {
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.CoachYard))
            {
                // This flag is never reset in this class, so once the research is found the
                // chapter stays blocked.
                CanNotBeActivated = true;
            }
            return !CanNotBeActivated;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("unlock_cy_note").Immediately());
            trigger.Clear();
            // Reset first, then adjust with 150 and 5 minutes. The timer is required: AdjustTimer
            // throws if the chapter was built with a null timer.
            trigger.ResetTimer();
            trigger.AdjustTimer(System.TimeSpan.FromMinutes(150), System.TimeSpan.FromMinutes(5));
        }
        
        public override SavedChapterState GetSavedState() => new UnlockCoachYardNoteChapterState(this);

        [System.Serializable]
        public class UnlockCoachYardNoteChapterState : TriggerBasedChapterState
        {
            private UnlockCoachYardNoteChapterState()
            {}

            public UnlockCoachYardNoteChapterState(UnlockCoachYardNoteChapter item) : base(item)
            {
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                UnlockCoachYardNoteChapter item = new UnlockCoachYardNoteChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
