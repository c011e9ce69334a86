using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Note played when the player builds track after S1P1; it then queues S1P2.
    /// </summary>
    public class SwitchBuiltChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public SwitchBuiltChapter()
        {
            SetTrigger(new TrackBuiltTrigger());
        }

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("switch_built").Immediately());
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // S1P2 runs on a timer trigger, which needs a timer to tick.
            Ctx.Deps.StoryController.RegisterChapter(
                new StoryS1P2Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new SwitchBuiltChapterState(this);
        }

        [Serializable]
        public class SwitchBuiltChapterState : TriggerBasedChapterState
        {
            private SwitchBuiltChapterState(){}

            /// <summary>
            /// The track trigger has no saved state; the constructor builds a fresh one on load.
            /// </summary>
            public SwitchBuiltChapterState(SwitchBuiltChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var result = new SwitchBuiltChapter();
                LoadBase(result);
                return result;
            }
        }
    }
}
