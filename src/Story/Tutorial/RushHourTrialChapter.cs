/*
 * Hands play off to a separate level and waits for it to report back. OnActivate asks
 * GameController to save, and two callbacks record the save name and then a done flag. Once the
 * save is done, OnFixedUpdateCall starts the prague-waves level a single time, with start settings
 * that point back at that save and carry the RushHourTrial continuation flag. The chapter counts
 * as finished when the level controller's start settings carry RushHourPassed, and finishing
 * registers StoryS9P2Chapter.
 */
using System;
using Game.Context;
using Game.Level;
using Game.Story.Tutorial;
using Game.Story.Tutorial.EventBasedChapters;

namespace Game.Story.Tutorial
{
    /// <summary>
    /// Takes the current game, saves it, and initiates the Rush Hour level as a separate game.
    /// The save is preserved to be restored once the new game is completed.
    /// </summary>
    public class RushHourTrialChapter : Chapter
    {
        private string saveName;

        private bool saveDone = false;
        private bool newGameStarted = false;

        public override bool ShouldActivate => true;
        public override int LevelOfPriority => 0;

        /// <summary>
        /// The ?. makes this false when StartSettings is null.
        /// </summary>
        private bool RushHourPassed => Ctx.Deps.LevelController.StartSettings?.ContinuationFlag == "RushHourPassed";

        public override void OnActivate()
        {
            base.OnActivate();

            // The first callback stores the save name and the second marks the save as done; the
            // level is not started before the second one runs.
            Ctx.Deps.GameController.SaveGameAndWait("Before Rush Hour Trial", saveName => this.saveName = saveName, saveName => saveDone = true);
        }

        public override bool IsFinished()
        {
            return RushHourPassed;
        }

        public override void OnFixedUpdateCall()
        {
            base.OnFixedUpdateCall();

            // Runs on every fixed update. newGameStarted keeps the level from being started a
            // second time while the switch takes effect.
            if (RushHourPassed) return;
            if (!saveDone) return;
            if (newGameStarted) return;
            MapStartSettings mapStartSettings = new MapStartSettings.MapSettingsBuilder()
                .PreviousSave(saveName)
                .ContinuationFlag("RushHourTrial")
                .Build();

            LevelDefinition levelDefinition = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague-waves");

            SceneController.Instance.StartNewGameWithoutReloadingScene(levelDefinition, mapStartSettings);

            newGameStarted = true;
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.StoryController.RegisterChapter(new StoryS9P2Chapter());
        }

        [Serializable]
        public class StoryS8P6ChapterState : SavedChapterState
        {
            private readonly string saveName;

            private StoryS8P6ChapterState() { }

            public StoryS8P6ChapterState(RushHourTrialChapter item) : base(item)
            {
                this.saveName = item.saveName;
            }

            public override Chapter Load()
            {
                RushHourTrialChapter chapter = new RushHourTrialChapter();
                LoadBase(chapter);
                chapter.saveName = saveName;
                // A loaded chapter treats its save as done whenever a name was stored, so it can
                // start the level without saving again.
                chapter.saveDone = saveName != null;
                return chapter;
            }
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS8P6ChapterState(this);
        }
    }
}
