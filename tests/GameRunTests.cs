/*
 * Runs whole-game flows. Started without Steam, the game logs the failed Steam init and asks to
 * quit. A level chosen from the menu lets a train be sent out by its exit signal, shows its
 * detail, and returns to the menu. A waiting train boards through its detail's platform button but
 * not through another station's platform.
 */
using System.Linq;
using Game.Context;
using Game.Level;
using Game.Railroad;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class GameRunTests : GameTest
    {
        [Fact]
        public void WithoutSteamTheGameQuitsAtStart()
        {
            var errors = new System.Collections.Generic.List<string>();
            // Every logged message is collected, whatever its type, and the check only looks for
            // the Steam failure.
            Debug.Logged += (message, type) => errors.Add(message);
            GameScenes.Start();
            EngineLoop.Run(30);

            Assert.True(EngineLoop.QuitRequested);
            Assert.Contains(errors, e => e.Contains("Failed init of Steam Client"));
        }

        [Fact]
        public void ALevelIsPlayedFromTheMenuAndTheMenuComesBack()
        {
            Boot();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);

            Play(Storage.Main, "two-stations");
            IControllers deps = Ctx.Deps;
            // The names are sorted, so the check does not depend on the repository's order.
            Assert.Equal(new[] { "Alpha", "Beta" }, deps.StationRepository.GetStations().Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(2, deps.NodeRepository.GetSemaphores().Count());

            BuyStationTracks();
            Game.Train.Train train = AcceptTrain(200);
            float waiting = train.BoardTrain.transform.position.x;

            Semaphore exit = ExitSignal(train);
            Click(exit.GetBoardNode().transform.position);
            // Clicking the exit signal allocates it, which lets the waiting train leave.
            Assert.Equal(Node.State.Allocated, exit.AllocationState);
            EngineLoop.RunUntil(() => train.BoardTrain.transform.position.x > waiting + 300f, 600);
            Assert.True(train.BoardTrain.transform.position.x > waiting + 300f);
            // Past the HUD in the screen's middle, the pointer over the train shows its label's timeline, and a click on it opens its detail.
            EngineLoop.RunUntil(() => Camera.main.WorldToScreenPoint(train.BoardTrain.GetBounds().center).x > 1030f, 600);
            Vector3 at = train.BoardTrain.GetBounds().center;
            EventSystem.PointerMove(Point(at));
            Assert.True(train.BoardTrain.IsHighlighted);
            Click(at, 3);
            Assert.Equal(train, deps.DetailPanel.TrainDetail.Train);
            Assert.Empty(EngineLoop.Exceptions);

            // Going back to the menu must leave QuitRequested false, so leaving a level does not
            // quit the game.
            UnityEngine.Object.FindObjectOfType<Game.GameController>().MainMenu();
            WaitForMenu();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.False(EngineLoop.QuitRequested);
        }

        [Fact]
        public void AWaitingTrainIsTakenInByItsDetailsPlatformButtonAndNotByAnotherStationsPlatform()
        {
            Boot();
            Play(Storage.Main, "two-stations");
            BuyStationTracks();
            Game.Train.Train train = WaitingTrain();

            // The train's schedule popup, which the pointer over its button brings out, leaves the click to the button.
            SelectWaitingTrain(train);
            Assert.True(train.FirstScheduled.Station.StationSign.AcceptButtons.TrainSchedulePopup.activeSelf);
            var detail = UnityEngine.Object.FindObjectOfType<Game.Hud.Detail.TrainPanel.TrainDetail>();
            Assert.True(detail.IsShown());
            Assert.Equal(train, detail.Train);
            // Beta's platform can't take a train that starts at Alpha.
            Click(PlatformMiddle(Ctx.Deps.StationRepository.GetStationByName("Beta").Tracks[1]), 3);
            Assert.False(train.OnBoard);

            // On another try, the detail's button for platform 1.
            SelectWaitingTrain(train);
            // TrackButtons[0] is the detail's first platform button, the one that takes the train
            // in.
            UIElements.MultiTargetButton platform = detail.TrainEnterPanel.TrackSelector.TrackButtons[0];
            PointerClick(platform, 3);
            Assert.True(train.OnBoard);
        }
    }
}
