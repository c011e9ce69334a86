/*
 * Sets up one wave when it activates. It unlocks the wave's station and grants the items to
 * connect it, then copies eligible prototype trains into the timetable. Next it moves the game
 * clock to the wave start, resets play time and raises the wave-started event. The chapter is
 * always ready to activate, finishes at once and saves nothing. On wave 1 it also buys the
 * starting station's tracks, starts normal time and registers the commentary chapters, each only
 * if it is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Story;
using Game.Story.Tutorial.WavesOfChaosChapters;
using Game.Train;

namespace Game.Level.Waves
{
    public class StartWaveChapter : Chapter
    {
        public override bool ShouldActivate => true;

        private readonly int waveOrdinal;
        private readonly List<Train.Train> trains;
        /// <summary>
        /// Offset of this wave from WavesLevel.LevelStart, fixed at construction from the script
        /// that is current then.
        /// </summary>
        private readonly TimeSpan waveOffset;

        public StartWaveChapter(int waveOrdinal, List<Train.Train> trains)
        {
            this.waveOrdinal = waveOrdinal;
            this.trains = trains;
            this.waveOffset = WavesLevel.CurrentScript.WaveOffset(this.waveOrdinal);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            var unlockedSoFar = WavesLevel.CurrentScript.UnlockedBeforeWave(this.waveOrdinal);
            this.UnlockNextStation(unlockedSoFar);
            // A prototype is copied when its contract ordinal is at most this wave and every
            // visited station is unlocked; the set includes this wave's station because
            // UnlockNextStation adds it. In wave 2, for example, a wave-1 prototype is scheduled
            // again.
            this.trains.Where(train => train.OrdinalInContract <= this.waveOrdinal).Where(train => train.ScheduledVisits.All(visit => unlockedSoFar.Contains(visit.Station))).ForEach(this.ScheduleForWave);
            // The clock jumps to LevelStart plus this wave's offset, and play time restarts, so
            // the play time FinishWaveChapter reads covers only this wave.
            Ctx.Deps.GameControllers.TimeController.SetTime(WavesLevel.LevelStart + this.waveOffset);
            Ctx.Deps.GameControllers.TimeController.ResetPlayTime();
            Ctx.Deps.EventManager.TriggerWaveStarted();
            // Only wave 1 starts time here; later waves are resumed by the waves screen callback
            // in FinishWaveChapter.
            if (this.waveOrdinal == 1)
                Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }

        public static bool ShouldRunTutorial()
        {
            // True when the level was started from a previous save, or the player has not played
            // Waves of Chaos before.
            return !string.IsNullOrEmpty(Ctx.Deps.LevelController.StartSettings.PreviousSave) ||
                   !PlayerSettings.HasPlayedWavesOfChaos();
        }

        private void RegisterWocCommentaryChapters()
        {
            // The first scheduled train supplies the two stations the tutorial chapter receives;
            // with no scheduled trains, both arguments are null.
            var first = Ctx.Deps.Timetable.GetScheduledTrains().FirstOrDefault();

            // Each chapter is registered only when absent, so calling this once per train
            // scheduled in wave 1 adds each chapter once.
            if (Ctx.Deps.StoryController.GetChapter<WavesOfChaosChapter>() == null && ShouldRunTutorial())
                Ctx.Deps.StoryController.RegisterChapter(
                    new WavesOfChaosChapter(first?.ScheduledVisits[0].Station, first?.ScheduledVisits[1].Station));
            if (Ctx.Deps.StoryController.GetChapter<WaveFinishedNoteChapter>() == null)
                Ctx.Deps.StoryController.RegisterChapter(new WaveFinishedNoteChapter());
            if (Ctx.Deps.StoryController.GetChapter<WaveFailedNoteChapter>() == null)
                Ctx.Deps.StoryController.RegisterChapter(new WaveFailedNoteChapter());
            if (Ctx.Deps.StoryController.GetChapter<TrainAlmostTimedOutChapter>() == null)
                Ctx.Deps.StoryController.RegisterChapter(new TrainAlmostTimedOutChapter());
            if (Ctx.Deps.StoryController.GetChapter<NoTrainsInTimeoutRiskChapter>() == null)
                Ctx.Deps.StoryController.RegisterChapter(new NoTrainsInTimeoutRiskChapter());
            if (Ctx.Deps.StoryController.GetChapter<RunOutOfPlatformsRiskChapter>() == null)
                Ctx.Deps.StoryController.RegisterChapter(new RunOutOfPlatformsRiskChapter());
            if (Ctx.Deps.StoryController.GetChapter<PlatformsRiskFinishedChapter>() == null)
                Ctx.Deps.StoryController.RegisterChapter(new PlatformsRiskFinishedChapter());
            if (Ctx.Deps.StoryController.GetChapter<MoreTrainsSpawnedWocChapter>() == null)
                Ctx.Deps.StoryController.RegisterChapter(new MoreTrainsSpawnedWocChapter());
        }

        private void UnlockNextStation(ISet<Station> unlockedSoFar)
        {
            // Wave 1 also gets the wave-0 station's tracks for free, in addition to its own
            // unlocked station.
            if (this.waveOrdinal == 1)
                Ctx.Deps.GameControllers.BuyController.BuyStationTracksForFree(
                    WavesLevel.CurrentScript.UnlockedInWave(0));
            var station = WavesLevel.CurrentScript.UnlockedInWave(this.waveOrdinal);
            // A wave with no new station grants no items and leaves the set unchanged.
            if (station == null)
                return;
            // Items are computed against the stations unlocked before this one; only afterwards is
            // the station added to the caller's set.
            foreach (var pair in WavesLevel.CurrentScript.ItemsToConnectStation(unlockedSoFar, station).InventoryChanges)
                Ctx.Deps.InventoryController.AddItem(pair.Key, pair.Value);
            Ctx.Deps.GameControllers.BuyController.BuyStationTracksForFree(station);
            unlockedSoFar.Add(station);
        }

        private void ScheduleForWave(Train.Train prototype)
        {
            // The copy's reporting number is the prototype's number followed by the wave ordinal,
            // so prototype "12" in wave 3 becomes "123"; it is created with this wave's offset
            // plus one WavesLevel.WavePeriod.
            var copy = prototype.CreateCopy($"{prototype.ReportingNumber}{this.waveOrdinal}", this.waveOffset + WavesLevel.WavePeriod);
            // Only the copy takes this wave's ordinal; the prototype keeps its own for the filter
            // in later waves.
            copy.OrdinalInContract = this.waveOrdinal;
            Ctx.Deps.Timetable.AddTrain(copy);
            if (this.waveOrdinal == 1)
                this.RegisterWocCommentaryChapters();
        }

        public override bool IsFinished() => true;

        public override SavedChapterState GetSavedState() => null;
    }
}
