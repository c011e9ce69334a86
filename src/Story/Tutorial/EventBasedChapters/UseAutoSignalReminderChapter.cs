/*
 * Plays a reminder to use auto signals once the UseAutoSignalReminderTrigger fires, but only while
 * a LearnAutoSignalChapter is registered and not active. UnlockAutomaticRoutingChapter registers
 * this chapter with 15 clicks and a five-minute timer. OnTrigger blocks the chapter for good once
 * that check fails. OnActivate plays the narration immediately and clears the trigger, and the
 * saved state keeps a typed trigger state.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class UseAutoSignalReminderChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public UseAutoSignalReminderChapter(int numOfClicksToTrigger, Timer timer) : this()
        {
            SetTrigger(new UseAutoSignalReminderTrigger(numOfClicksToTrigger, timer));
        }
        
        private UseAutoSignalReminderChapter(){}

        protected override bool OnTrigger(object context)
        {
            var chapter = Ctx.Deps.StoryController.GetChapter<LearnAutoSignalChapter>();
            // A missing chapter and an active one both block. For example, a registered but
            // inactive LearnAutoSignalChapter lets the reminder through.
            if (chapter == null || chapter.Active)
            {
                CanNotBeActivated = true;
            }
            // The flag is never lowered in this class, so after one failed check every later call
            // returns false.
            return !CanNotBeActivated;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("use_auto_signal_reminder").Immediately());
            trigger.Clear();
        }
        
        public override SavedChapterState GetSavedState() => new UseAutoSignalReminderChapterState(this);

        [System.Serializable]
        public class UseAutoSignalReminderChapterState : TriggerBasedChapterState
        {
            private UseAutoSignalReminderChapterState()
            {}

            public UseAutoSignalReminderChapterState(UseAutoSignalReminderChapter item) : base(item)
            {
                trigger = new UseAutoSignalReminderTrigger.UseAutoSignalReminderTriggerState((UseAutoSignalReminderTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The private constructor sets no trigger of its own before LoadBase runs.
                UseAutoSignalReminderChapter item = new UseAutoSignalReminderChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
