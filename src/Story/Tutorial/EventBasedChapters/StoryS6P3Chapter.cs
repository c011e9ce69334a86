/*
 * Plays "story_s6_p3_1" directly through the narration controller while music intensity is set to
 * 0.1 and tweened up to 5 over 16 seconds. The chapter then waits for that narration to stop. At
 * that point FadeIn restores normal time speed, locks the speed constraint to the normal
 * multiplier and fades the overlay in, and "story_s6_p3_2" runs through RunNarration. Finishing
 * registers StoryS6P4Chapter with a Timer built from two seconds. The hasFadedIn flag is saved, so
 * a reload reapplies the same time and overlay settings.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS6P3Chapter : TriggerBasedChapter<bool>
    {
        public override int LevelOfPriority => 0;

        protected override bool DelayedActivationAllowed => false;

        public StoryS6P3Chapter()
        {
            SetTrigger(new CycleFinishedTrigger());
        }

        protected override bool OnTrigger(bool context)
        {
            return true;
        }
        
        /// <summary>
        /// Only FadeIn sets this flag. It tells the saved state whether the time lock and overlay
        /// fade must be reapplied on load.
        /// </summary>
        private bool hasFadedIn;
        
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // The subscription is made on activation and on loading as active, and OnDestroy
            // removes it. Without it, the second narration and the fade would never start.
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("story_s6_p3_1").Immediately());
            // Intensity drops to 0.1 first, so the tween below reads 0.1 through its getter as the
            // starting value.
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            
            // DOTween.To drives SetIntensityOverride from the current Intensity to 5 over 16
            // seconds.
            DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 16f).Play();
            
            trigger.Clear();
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.StoryController.RegisterChapter(new StoryS6P4Chapter(new Timer(TimeSpan.FromSeconds(2))));
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Other narrations stopping are ignored; only the end of the first part moves the
            // chapter on.
            if (!narration.Voiceover.Equals("story_s6_p3_1"))
                return;

            FadeIn();
            RunNarration(new NarrationDefinition("story_s6_p3_2").Immediately());
        }

        private void FadeIn()
        {
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
            // Besides switching time to normal, the speed constraint is pinned to
            // TimeNormalMultiplier.
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = Game.Time.TimeController.TimeNormalMultiplier;
            Ctx.Deps.OverlayController.FadeIn(1.2f);
            hasFadedIn = true;
        }
        
        #region Save

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new StoryS6P3ChapterState(this);
        }

        [Serializable]
        public class StoryS6P3ChapterState : TriggerBasedChapterState
        {
            private bool hasFadedIn;
            
            private StoryS6P3ChapterState()
            {
            }

            public StoryS6P3ChapterState(StoryS6P3Chapter item) : base(item)
            {
                hasFadedIn = item.hasFadedIn;
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new StoryS6P3Chapter {hasFadedIn = hasFadedIn};

                // FadeIn runs before LoadBase, so a chapter saved after the first narration comes
                // back with normal time and the overlay faded in. A chapter saved earlier keeps
                // hasFadedIn false and skips this step.
                if (hasFadedIn)
                    chapter.FadeIn();
                
                LoadBase(chapter);

                return chapter;
            }
        }

        #endregion
    }
}    
