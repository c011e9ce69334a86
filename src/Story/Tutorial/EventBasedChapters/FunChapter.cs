/*
 * A reusable chapter that, each time its timer trigger fires, plays one narration picked from
 * fourteen fun_narration keys through MultipleChapterNarrations. Finishing resets the timer, so
 * the chapter fires again later. The saved state stores both the narration picker's state and the
 * timer trigger state, so the selection history survives save and load.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class FunChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override bool Reusable => true;

        /// <summary>
        /// Holds the narration pool. Its own saved state is carried separately in FunChapterState.
        /// </summary>
        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();

        /// <summary>
        /// The timer defaults to null and is passed straight into TimerTrigger. Load uses this
        /// default and leaves the rest to the saved trigger state and LoadBase.
        /// </summary>
        public FunChapter(Timer timer = null)
        {
            narrations
                .WithNarration("fun_narration1")
                .WithNarration("fun_narration2")
                .WithNarration("fun_narration3")
                .WithNarration("fun_narration4")
                .WithNarration("fun_narration5")
                .WithNarration("fun_narration6")
                .WithNarration("fun_narration7")
                .WithNarration("fun_narration8")
                .WithNarration("fun_narration9")
                .WithNarration("fun_narration10")
                .WithNarration("fun_narration11")
                .WithNarration("fun_narration12")
                .WithNarration("fun_narration13")
                .WithNarration("fun_narration14");

            SetTrigger(new TimerTrigger(timer));
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // GetNextRandomNarration supplies the key. Which key it picks depends on the picker's
            // internal state, which is restored on load.
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            
            // Resetting here rather than on activation starts the next wait only after the
            // narration has finished.
            trigger.ResetTimer();
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new FunChapterState(this);
        }

        [Serializable]
        public class FunChapterState : TriggerBasedChapterState
        {
            private MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;
            private FunChapterState(){}
            
            public FunChapterState(FunChapter item) : base(item)
            {
                // The picker's state is captured so the random rotation continues after load.
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new FunChapter();
                // The null-conditional leaves the fresh fourteen-entry pool untouched when the
                // save has no narration state.
                narrations?.Load(result.narrations);
                LoadBase(result);
                
                return result;
            }
        }
    }
}
