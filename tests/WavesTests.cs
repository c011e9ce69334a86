/*
 * Starts the waves level with a fixed generator seed and runs its first wave at high speed until
 * the wave finishes. It checks that the wave spawns more than one train into the stations unlocked
 * so far. It also checks that the wave fails once a waiting train has stood still past the level's
 * enter timeout. A failed wave stops time, records the level as finished and leaves the waves
 * score at zero.
 */
using System;
using System.Linq;
using FMODUnity;
using Game;
using Game.Context;
using Game.Level;
using Game.Level.Waves;
using Game.Time;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WavesTests : GameTest
    {
        [Fact]
        public void ARushHourWaveSpawnsItsTrainsAndFailsWhenATrainWaitsPastTheTimeout()
        {
            RuntimeManager.StandInEventLength = TimeSpan.FromSeconds(0.5);
            Boot();
            PlayerSettings.SetPlayedWavesOfChaos(true);

            LevelDefinition level = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague-waves");
            // A fixed seed makes wave 1 bring a second train to an occupied one-platform station.
            SceneController.Instance.StartNewGame(level, new MapStartSettings.MapSettingsBuilder().RandomGeneratorSeed("2").Build());
            WaitForGame();
            IControllers deps = Ctx.Deps;
            WavesLevel.WavesLevelScript script = WavesLevel.CurrentScript;
            Assert.Equal(1, script.WaveOrdinal);
            // Before wave 2 only Bubny and Dejvice are open and Holesovice stays inactive, so wave
            // 1's trains may visit only those two.
            Assert.Equal(new[] { "Bubny", "Dejvice" }, script.UnlockedBeforeWave(2).Select(s => s.Name).OrderBy(n => n));
            Assert.False(deps.StationRepository.GetStationByName("Holesovice").Active);
            // The board is built over frames by real time, so the wave's trains may come a few frames after the level.
            System.Collections.Generic.List<Game.Train.Train> wave = null;
            // Prototypes are left out, and only trains with contract ordinal 1 count as this
            // wave's trains.
            EngineLoop.RunUntil(() => (wave = deps.TrainRepository.Trains.Where(t => !t.IsPrototype && t.OrdinalInContract == 1).ToList()).Count > 1, 300);
            Assert.True(wave.Count > 1);
            Assert.All(wave.SelectMany(t => t.ScheduledVisits), v => Assert.Contains(v.Station, script.UnlockedBeforeWave(2)));

            bool? failed = null;
            deps.EventManager.OnWaveFinished += (ordinal, wasFailed) => failed = wasFailed;
            var time = (TimeController)deps.GameControllers.TimeController;
            time.Time25();
            var spawn = deps.GameControllers.TrainSpawnController;
            EngineLoop.RunUntil(() => failed != null, 3000);

            Assert.True(failed);
            // One wave train got onto the board while exactly one other still waits to enter, and
            // that train's standstill reaches the timeout.
            Assert.Contains(spawn.TrainsOnBoard, wave.Contains);
            Game.Train.Train waiting = spawn.WaitingTrains.Single(wave.Contains);
            Assert.True(time.CurrentTime - waiting.NotMovingSince >= level.TrainEnterTimeout);
            Assert.True(time.Stopped);
            // The finished record may come after the wave ends, so the test waits up to 100 frames
            // for it.
            EngineLoop.RunUntil(() => deps.StorageController.GetLastFinished(level, null) != null, 100);
            Assert.NotNull(deps.StorageController.GetLastFinished(level, null));
            Assert.Equal(0, deps.WavesScore.Score);
        }
    }
}
