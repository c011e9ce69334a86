/*
 * Opens the story. Activation starts the office intro illustration, and while the chapter is
 * active game time is stopped and narration endings drive a short chain: when hello1 stops, hello3
 * plays, and when hello3 stops, the interface introduction task is added as lastTask and the
 * story-started achievement unlocks. The chapter is finished only once the base condition holds
 * and its narration field is null or finished. OnDestroy restarts time and unsubscribes, and
 * finishing marks the player as no longer a first-time player.
 */
using Game.Achievements;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using System;
using static Game.IllustrationController;

namespace Game.Story.Tutorial
{
    public class IntroductionChapter : Chapter
    {
        private Narration narration;

        /// <summary>
        /// Read only by the save state, which stores and restores it by node name.
        /// </summary>
        private readonly Semaphore semaphore;

        public IntroductionChapter(Semaphore semaphore)
        {
            this.semaphore = semaphore;
        }

        public override bool ShouldActivate => true;

        public override bool IsFinished()
        {
            return base.IsFinished() && (narration == null || narration.Finished);
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            // Time stays stopped until OnDestroy sets Stopped back to false.
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            Ctx.Deps.EventManager.NarrationStopped += NarrationIntroStopped;
        }

        private void NarrationIntroStopped(Narration narration)
        {
            // Any voiceover other than hello1 and hello3 is ignored.
            if (narration.Voiceover == "hello1")
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("hello3"));
            }
            else if (narration.Voiceover == "hello3")
            {
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(InterfaceIntroductionTask.Create());
                Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryStarted);
            }
        }

        public override void OnFinish()
        {
            base.OnFinish();
            PlayerSettings.SetFirstTimePlayer(false);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.IllustrationController.StartOfficeIntroIllustration();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.GameControllers.TimeController.Stopped = false;
            Ctx.Deps.EventManager.NarrationStopped -= NarrationIntroStopped;
        }

        public override SavedChapterState GetSavedState()
        {
            return new IntroductionChapterState(this);
        }

        [Serializable]
        public class IntroductionChapterState : SavedChapterState
        {
            private Railroad.SavedNodeReference semaphore;

            private IntroductionChapterState() { }

            public IntroductionChapterState(IntroductionChapter item) : base(item)
            {
                semaphore = new SavedNodeNameReference(item.semaphore);
            }

            public override Chapter Load()
            {
                // The stored node is cast back to Semaphore, so it must still be one when the save
                // is loaded.
                IntroductionChapter item = new IntroductionChapter((Semaphore)semaphore.GetNode());
                LoadBase(item);
                return item;
            }
        }
    }
}
