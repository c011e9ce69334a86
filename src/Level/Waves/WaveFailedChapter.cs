/*
 * Ends the game when a train waits too long to spawn. The trigger, built from the level's train
 * enter timeout, records the failing train. The chapter then jumps ahead of whatever chapter is
 * active. Activation records the failure score, locks building, stops time, shows the game-over
 * screen and raises a failed wave-finished event.
 */
using System;
using Game.Context;
using Game.Hud;
using Game.Score;
using Game.Story;
using Game.Story.Triggers;
using Game.Train;
using UnityEngine;

namespace Game.Level.Waves
{
    public class WaveFailedChapter : TriggerBasedChapter<Train.Train>
    {
        /// <summary>
        /// Saves only the base chapter state; the failed train is not kept.
        /// </summary>
        [Serializable]
        public class SavedWaveFailedChapterState : SavedChapterState
        {
            private SavedWaveFailedChapterState()
            {
            }

            public SavedWaveFailedChapterState(Chapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var saved = new WaveFailedChapter();
                this.LoadBase(saved);
                return saved;
            }
        }

        private Train.Train failedTrain;

        protected override bool DelayedActivationAllowed => true;

        public WaveFailedChapter() =>
            this.SetTrigger(new TrainWaitingToSpawnTooLongTrigger(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value));

        protected override bool OnTrigger(Train.Train failedTrain)
        {
            this.failedTrain = failedTrain;
            return true;
        }

        public override void OnAnotherActiveChapterUpdate(Chapter activeChapter)
        {
            base.OnAnotherActiveChapterUpdate(activeChapter);
            // Lets the failure pre-empt the chapter that is currently active instead of waiting
            // its turn.
            if (this.trigger.HasBeenTriggered())
                Ctx.Deps.StoryController.SkipToChapterLate(this);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            this.GameOver();
        }

        private void GameOver()
        {
            Ctx.Deps.WavesScore.WaveFailed();
            Ctx.Deps.GameButtons.BuildButton.interactable = false;
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            var script = WavesLevel.CurrentScript;
            var discriminator = Ctx.Deps.StorageController.LevelDiscriminator(Ctx.Deps.LevelController.StartSettings);
            // Continuing from a save is offered only after wave 1, when saves exist for this level
            // and discriminator, and outside contest participation.
            ModalDialogUiController.CreateCustom<WavesScreen>()?.ShowWavesGameOver(script.WaveOrdinal > 1 &&
                                                                                  Ctx.Deps.StorageController.HasSaves(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, discriminator) && !Ctx.Deps.LevelController.StartSettings.ContestParticipation, this.failedTrain);
            // Passes ordinal 0 with the failed flag set, where FinishWaveChapter passes its wave
            // ordinal and false.
            Ctx.Deps.EventManager.TriggerWaveFinished(0, true);
        }

        /// <summary>
        /// Counts as finished as soon as it is active, so activation alone completes it.
        /// </summary>
        public override bool IsFinished() => base.IsFinished() || this.active;

        public override SavedChapterState GetSavedState() => new SavedWaveFailedChapterState(this);
    }
}
