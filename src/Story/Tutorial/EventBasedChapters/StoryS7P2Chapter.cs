/*
 * Waits for an AutoSignalBuiltTrigger set up for automatic semaphores and accepts any context it
 * delivers. On activation it drops music intensity to 0.1, tweens it up to 5 over 16 seconds, and
 * runs "story_s7_p2" immediately. The chapter reports an ExpirationTime of thirty minutes.
 * Finishing registers StoryS7P3Chapter, and the trigger's state is saved next to the chapter's own
 * state.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Story.Triggers;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS7P2Chapter : TriggerBasedChapter<object>
    {
        public override int LevelOfPriority => 0;
        protected override bool DelayedActivationAllowed => false;

        public override TimeSpan ExpirationTime => TimeSpan.FromMinutes(30);

        public StoryS7P2Chapter()
        {
            // Only the Auto semaphore type is handed to the trigger.
            SetTrigger(new AutoSignalBuiltTrigger(Semaphore.SemaphoreType.Auto));
        }

        /// <summary>
        /// The context object is never inspected; every call returns true.
        /// </summary>
        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Intensity is set low first, so the tween's getter reads 0.1 as its starting value.
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            
            // The tween drives SetIntensityOverride up to 5 over 16 seconds; the narration starts
            // right after the tween begins.
            DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 16f).Play();
            RunNarration(new NarrationDefinition("story_s7_p2").Immediately());

            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P3Chapter());
        }

        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS7P2ChapterState(this);
        }

        [Serializable]
        public class StoryS7P2ChapterState : TriggerBasedChapterState
        {
            private StoryS7P2ChapterState()
            {
            }

            public StoryS7P2ChapterState(StoryS7P2Chapter item) : base(item)
            {
                // The cast assumes the trigger is the AutoSignalBuiltTrigger from the constructor;
                // another type would throw InvalidCastException.
                trigger = new AutoSignalBuiltTrigger.AutoSignalBuiltTriggerState((AutoSignalBuiltTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The public constructor runs here, so a fresh AutoSignalBuiltTrigger exists
                // before LoadBase is called.
                var chapter = new StoryS7P2Chapter();

                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}    
