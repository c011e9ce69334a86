/*
 * Covers the pause menu and auto-signal routing. The constructor calls Boot, so each fact starts
 * from a freshly booted game. The first fact checks that Escape changes nothing in the menu scene,
 * while in a level it shows and hides the pause menu and stops and resumes time with it. The
 * second writes an inline level with one auto signal into the community levels folder. It then
 * checks which platforms the signal offers as destinations as tracks are bought, a train occupies
 * Beta and the queueing research is completed.
 */
using System.IO;
using System.Linq;
using Game;
using Game.Context;
using Game.Level;
using Game.Railroad;
using Game.Time;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    public class PauseMenuAndAutoSignalTests : GameTest
    {
        /// <summary>
        /// Inline level text: a JSON header line, a row of station labels and the track row, then a
        /// stations section that maps letters to names and a one-train timetable. The track row's
        /// characters are given exactly as the level format reads them.
        /// </summary>
        private const string AutoSignalLevel =
            "{\"GameVersion\":\"1.9.0\",\"Name\":\"Auto Signal\",\"Uuid\":\"auto-signal\",\"InitialScore\":10000,\"ContractsEnabled\":false," +
            "\"ConfirmEachContract\":false,\"SaveLoadPossible\":true,\"BuildingEnabled\":true,\"Endless\":false,\"HasInventory\":false," +
            "\"ScoringModel\":3,\"PerfectScore\":0,\"TrainEnterTimeout\":0,\"Difficulty\":0,\"Trains\":1,\"Stations\":2,\"TotalMinutes\":30}\n" +
            "   A       B\n" +
            "~\u2844\u20D6_A1_\u2844\u20D1\u2844\u2844\u20D6_B1_\u2844~\n" +
            "+++stations\nA = Alpha\nB = Beta\n+++timetable\nR1 REG 80 LCC 0B 0 B#1#08:01:00#1 A#1#08:10:00#1#1\n";

        public PauseMenuAndAutoSignalTests()
        {
            Boot();
        }

        [Fact]
        public void EscapeTogglesThePauseMenuInALevelAndNotInTheMenu()
        {
            // Pressed in the menu, Escape must leave the Menu scene active.
            Escape();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);

            Play(Storage.Main, "two-stations");
            var pause = (PauseController)Ctx.Deps.GameControllers.PauseController;
            var time = (TimeController)Ctx.Deps.GameControllers.TimeController;
            Assert.False(pause.IsShown());
            Escape();
            Assert.True(pause.IsShown());
            // Showing the pause menu stops time, and hiding it again restarts time.
            Assert.True(time.Stopped);
            Escape();
            Assert.False(pause.IsShown());
            Assert.False(time.Stopped);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AnAutoSignalOffersBoughtFreePlatformsAndOccupiedOnesOnlyWithQueueing()
        {
            // A level with an auto signal, as a player's community level is stored.
            string levelDir = Path.Combine(DataPath, "community levels", "auto-signal");
            Directory.CreateDirectory(levelDir);
            File.WriteAllText(Path.Combine(levelDir, "level.txt"), AutoSignalLevel);
            Play(Storage.Community, "auto-signal");
            IControllers deps = Ctx.Deps;
            // Ordering by name puts Alpha first and Beta second, so platforms[1] is Beta. Single
            // requires each station to have exactly one track.
            Track[] platforms = deps.StationRepository.GetStations().OrderBy(s => s.Name).Select(s => s.Tracks.Values.Single()).ToArray();
            Track beta = platforms[1];
            Semaphore signal = deps.NodeRepository.GetSemaphores().Single(s => s.Type == Semaphore.SemaphoreType.Auto);
            IRoutingController routing = deps.GameControllers.RoutingController;

            deps.GameControllers.BuyController.BuyNode(platforms[0], false);
            Click(signal.GetBoardNode().transform.position, 3);
            Assert.Equal(signal, routing.SelectedSemaphore);
            Assert.False(routing.IsPossibleDestination(beta));
            deps.GameControllers.BuyController.BuyNode(beta, false);
            // These frames let the routing controller refresh its offered destinations after the
            // purchase.
            EngineLoop.Run(3);
            Assert.True(routing.IsPossibleDestination(beta));

            // Taking the train in from Beta's sign ends the signal's selection; the signal is selected again.
            AcceptTrain(20);
            Assert.Equal(Node.State.Occupied, beta.AllocationState);
            Click(signal.GetBoardNode().transform.position, 3);
            Assert.False(routing.IsPossibleDestination(beta));

            deps.ResearchController.CompleteResearch(ResearchController.Research.AutoRoutingQueue);
            EngineLoop.Run(3);
            Assert.True(routing.IsPossibleDestination(beta));
            // The platform's far end from the standing train, so that the click reaches the track.
            Vector3 west = beta.EndPoints.First().GetBoardNode().transform.position, east = beta.EndPoints.Last().GetBoardNode().transform.position;
            Click(west + (east - west) * 0.1f, 3);
            Assert.Equal(beta, signal.AutoRouteQueue.Single());
            Assert.Equal(Node.State.Free, signal.AllocationState);
        }
    }
}
