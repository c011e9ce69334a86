/*
 * Ends the tutorial. Hints are suppressed from registration, four closing narrations are queued on
 * activation or on load as active, and finishing toggles hints and clears the music intensity
 * override. On destroy, hints may show again and the override is cleared again.
 */
using System;
using Game.Context;
using Game.Hud.Modals;
using Game.Narrations;

namespace Game.Story.Tutorial
{
    public class EndChapter : NarrativeChapter
    {
        public override void OnRegister()
        {
            base.OnRegister();
            // Set at registration, before activation, and reset only in OnDestroy.
            Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = true;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Queued in order through the base RunNarration. Loading the chapter as active queues
            // all four again.
            RunNarration(new NarrationDefinition("end1"));
            RunNarration(new NarrationDefinition("end2"));
            RunNarration(new NarrationDefinition("end3"));
            RunNarration(new NarrationDefinition("end4"));
        }

        public override void OnFinish()
        {
            base.OnFinish();
            Ctx.Deps.GameControllers.HintsController.ToggleHints();
            
            Ctx.Deps.MusicController.ClearIntensityOverride();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = false;
            Ctx.Deps.MusicController.ClearIntensityOverride();
        }

        [Serializable]
        public class EndChapterState : SavedNarrativeChapterState
        {
            // Used for serialization
            // ReSharper disable once UnusedMember.Local
            private EndChapterState()
            {
            }

            public EndChapterState(EndChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                EndChapter chapter = new();
                LoadBase(chapter);
                return chapter;
            }
        }

        public override SavedChapterState GetSavedState()
        {
            return new EndChapterState(this);
        }
    }
}
