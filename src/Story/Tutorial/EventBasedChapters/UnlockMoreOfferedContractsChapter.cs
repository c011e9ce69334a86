/*
 * Tutorial step with no trigger: ShouldActivate is always true. OnActivate plays the intro
 * narration, and the NarrationStopped handler, subscribed in AfterActivationOrLoadAsActive and
 * removed in OnDestroy, adds the unlock task once that intro ends. OnFinish registers
 * StoryS5P3C1Chapter as the next chapter. The saved state adds no fields of its own.
 */
using Game.Context;
using Game.Narrations;
using Game.Tasks;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class UnlockMoreOfferedContractsChapter : Chapter
    {
        public override bool ShouldActivate => true;

        /// <summary>
        /// Runs after activation and after loading as active, so a reloaded active chapter still
        /// reacts when the intro narration ends.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_more_offered_contracts_intro").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();
            // The next story chapter is registered only when this one finishes.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS5P3C1Chapter());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removing the handler keeps a destroyed chapter from adding more tasks.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Equals is called on Voiceover, so a narration whose Voiceover is null throws
            // NullReferenceException here. Any other narration is ignored.
            if (narration.Voiceover.Equals("unlock_more_offered_contracts_intro"))
            {
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(UnlockMoreOfferedContractsTask.Create());
            }
        }
        
        public override SavedChapterState GetSavedState() => new UnlockMoreOfferedContractsChapterState(this);

        public UnlockMoreOfferedContractsChapter()
        {}

        [System.Serializable]
        public class UnlockMoreOfferedContractsChapterState : SavedChapterState
        {
            private UnlockMoreOfferedContractsChapterState()
            {}

            public UnlockMoreOfferedContractsChapterState(UnlockMoreOfferedContractsChapter item) : base(item)
            {}

            public override Chapter Load()
            {
                UnlockMoreOfferedContractsChapter item = new UnlockMoreOfferedContractsChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
