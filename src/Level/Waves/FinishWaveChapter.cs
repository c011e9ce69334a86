/*
 * Ends a wave once every train has been dispatched. On activation it disables the build button,
 * applies the inventory increment, stops time, records play time and restarts a tween sequence.
 * That sequence saves the score, shows the waves screen after four seconds and then marks the wave
 * finished. Saved state keeps only the wave ordinal and the finished flag, so a chapter loaded
 * while active skips the sequence and finishes on the next fixed update.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using Game.Score;
using Game.Schedule;
using Game.Story;
using Game.Story.Triggers;
using Game.Train;
using UnityEngine;

namespace Game.Level.Waves
{
    public class FinishWaveChapter : TriggerBasedChapter<object>
    {
        /// <summary>
        /// Serialized snapshot holding the wave ordinal and finished flag; play time and the tween
        /// sequence are not stored.
        /// </summary>
        [Serializable]
        public class SavedFinishWaveChapterState : SavedChapterState
        {
            private readonly int waveOrdinal;
            private bool waveFinished;

            private SavedFinishWaveChapterState()
            {
            }

            public SavedFinishWaveChapterState(FinishWaveChapter item) : base(item)
            {
                this.waveOrdinal = item.waveOrdinal;
                this.waveFinished = item.waveFinished;
            }

            public override Chapter Load()
            {
                // The constructor builds a fresh trigger and sequence; LoadBase then restores the
                // shared chapter state, which decides Active.
                var state = new FinishWaveChapter(this.waveOrdinal) { waveFinished = this.waveFinished };
                this.LoadBase(state);
                // The tween cannot resume from a save, so loadedActive makes OnFixedUpdateCall
                // finish the wave directly instead.
                if (state.Active)
                    state.loadedActive = true;
                return state;
            }
        }

        private readonly int waveOrdinal;
        private bool waveFinished;
        private TimeSpan wavePlayTime;
        private Sequence finishWaveSequence;
        private bool loadedActive;

        protected override bool DelayedActivationAllowed => true;

        /// <summary>
        /// True only for the third wave when the start settings carry the RushHourTrial
        /// continuation flag; that wave re-enables building and shows no waves screen.
        /// </summary>
        private bool IsRushHourTrialLastWave => Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial" && this.waveOrdinal == 3;

        public FinishWaveChapter(int waveOrdinal)
        {
            this.waveOrdinal = waveOrdinal;
            this.SetTrigger(new AllTrainsDispatchedTrigger());
            // SetAutoKill(false) keeps the sequence alive after it completes so OnActivate can
            // Restart it; OnKill clears the field so later ?. calls do nothing. SaveScore runs at
            // 0 s, ShowWavesScreen at 4 s, and FinishWave is appended at the sequence end.
            this.finishWaveSequence = DOTween.Sequence()
                .PrependCallback(this.SaveScore)
                .InsertCallback(4f, this.ShowWavesScreen)
                .AppendCallback(this.FinishWave)
                .SetAutoKill(false)
                .OnKill(() => this.finishWaveSequence = null);
        }

        public override void OnDestroy() => this.finishWaveSequence?.Kill();

        /// <summary>
        /// Any firing of the trigger activates the chapter; the payload is ignored.
        /// </summary>
        protected override bool OnTrigger(object a) => true;

        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.GameButtons.BuildButton.interactable = false;
            Ctx.Deps.LevelController.CurrentLevel.Inventory.ApplyStateIncrement(Ctx.Deps.InventoryController);
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            // Time is stopped just before reading play time, so wavePlayTime is the play time at
            // the moment of activation.
            this.wavePlayTime = Ctx.Deps.GameControllers.TimeController.RealPlayTime;
            this.finishWaveSequence.Restart();
        }

        public override void OnFixedUpdateCall()
        {
            base.OnFixedUpdateCall();
            if (this.loadedActive)
                this.FinishWave();
        }

        /// <summary>
        /// Marks the wave finished and raises the wave-finished event as a success; the sequence is
        /// killed and released so OnDestroy has nothing left to kill.
        /// </summary>
        private void FinishWave()
        {
            this.waveFinished = true;
            Ctx.Deps.EventManager.TriggerWaveFinished(this.waveOrdinal, false);
            this.finishWaveSequence?.Kill();
            this.finishWaveSequence = null;
        }

        private void ShowWavesScreen()
        {
            if (this.IsRushHourTrialLastWave)
            {
                Ctx.Deps.GameButtons.BuildButton.interactable = true;
                return;
            }
            // Example: finishing wave 3 looks up the station unlocked in wave 4 and the stations
            // available before wave 4, then grants the items needed to connect them.
            var nextStation = WavesLevel.CurrentScript.UnlockedInWave(this.waveOrdinal + 1);
            var availableStations = WavesLevel.CurrentScript.UnlockedBeforeWave(this.waveOrdinal + 1);
            var upgrade = WavesLevel.CurrentScript.ItemsToConnectStation(availableStations, nextStation);
            Ctx.Deps.LevelController.CurrentLevel.Inventory.ApplyStateIncrement(upgrade);
            // Wave 10 and later show the win screen and leave time and building off; earlier waves
            // restore normal time and the build button only when the next-wave screen calls back.
            if (this.waveOrdinal >= 10)
                ModalDialogUiController.CreateCustom<WavesScreen>()?.ShowWavesWin();
            else
                ModalDialogUiController.CreateCustom<WavesScreen>().ShowWavesNext(() =>
                {
                    Ctx.Deps.GameControllers.TimeController.TimeNormal();
                    Ctx.Deps.GameButtons.BuildButton.interactable = true;
                }, this.wavePlayTime, this.waveOrdinal, upgrade.InventoryChanges, nextStation);
            // Autosave is named after the level and the next wave, so finishing wave 3 saves as
            // "<level name> #4"; it is skipped after wave 10 and for levels that cannot be saved.
            if (this.waveOrdinal != 10 && Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible)
                Ctx.Deps.GameController.ForceAutoSave($"{Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Name} #{this.waveOrdinal + 1}");
        }

        private void SaveScore() => Ctx.Deps.WavesScore.WaveFinished(this.waveOrdinal);

        public override bool IsFinished() => this.waveFinished;

        public override Chapter.SavedChapterState GetSavedState() => new SavedFinishWaveChapterState(this);
    }
}
