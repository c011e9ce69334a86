/*
 * Saves a game through the pause menu with a train under way, loads that save back and restarts
 * the level, checking what each step keeps or resets. PlayUntilTrainUnderWay sets up the board and
 * returns the level definition that the save lookup needs. After the load, deps is fetched again
 * from Ctx.Deps, and the restart's checks read Ctx.Deps directly instead of the instance held
 * earlier.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Game;
using Game.Context;
using Game.Hud.MainMenu.Saves;
using Game.Level;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SaveLoadTests : GameTest
    {
        [Fact]
        public void ThePauseMenuSavesLoadsTheSaveBackWithTheTrainUnderWayAndRestarts()
        {
            LevelDefinition level = PlayUntilTrainUnderWay();
            IControllers deps = Ctx.Deps;
            var game = UnityEngine.Object.FindObjectOfType<GameController>();
            // A plain persistent side notification, as a mod would raise it, is kept by the save.
            deps.NotificationController.CreateSideNotification().Text("Mind the gap").CanBeDismissed();

            Escape();
            var pause = UnityEngine.Object.FindObjectOfType<PauseController>();
            PointerClick(pause.SaveButton, 1);
            // Time and the train's position are captured while the pause menu is open and time is
            // stopped, so they can be compared after loading.
            TimeSpan time = deps.GameControllers.TimeController.CurrentTime;
            Game.Train.Train train = deps.TrainRepository.Trains.Single();
            Vector3 position = train.BoardTrain.transform.position;
            PointerClick(pause.SaveList.NewSaveGameObject.transform, 0);
            // The file is written on a background thread, so frames run until it is done.
            var watch = Stopwatch.StartNew();
            // The wait gives up after 30 seconds of wall-clock time even if saving never finishes,
            // and the assert below then fails.
            while (game.Saving && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                EngineLoop.Frame();
                Thread.Sleep(5);
            }
            Assert.False(game.Saving);
            StorageController.SaveFile last = deps.StorageController.LastSave(level, null);
            // The save record holds whole seconds, so the captured time is cut to hours, minutes
            // and seconds before comparing; for example, 1:05:12.7 becomes 1:05:12.
            Assert.Equal(new TimeSpan(time.Hours, time.Minutes, time.Seconds), last.InGameTime);

            PointerClick(pause.LoadButton);
            // Picks the list row whose file name matches the latest save and clicks its button.
            PointerClick(pause.SaveList.ItemList.GetComponentsInChildren<SaveListItem>().Single(r => r.Item.FileName == last.FileName).GetComponentInChildren<UnityEngine.UI.Button>(), 2);
            WaitForGame();
            deps = Ctx.Deps;
            Game.Train.Train loaded = deps.TrainRepository.Trains.Single();
            Assert.Equal(train.Uuid, loaded.Uuid);
            // After loading, the train may sit less than 5 units from where it was saved.
            Assert.True(Vector3.Distance(position, loaded.BoardTrain.transform.position) < 5f);
            Assert.True(deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values).All(t => t.Active));
            // Unlike the save record, the loaded clock is compared with the full captured time.
            Assert.Equal(time, deps.GameControllers.TimeController.CurrentTime);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Game.Hud.Notification.NotificationItem>(), n => n.MainText.text == "Mind the gap");

            Escape();
            PointerClick(UnityEngine.Object.FindObjectOfType<PauseController>().RestartButton, 2);
            WaitForGame();
            // After the restart the train that was under way is gone and the clock is behind the
            // saved time. The current time's text serves as the failure message.
            Assert.DoesNotContain(Ctx.Deps.TrainRepository.Trains, t => t.Uuid == train.Uuid);
            Assert.True(Ctx.Deps.GameControllers.TimeController.CurrentTime < time, Ctx.Deps.GameControllers.TimeController.CurrentTime.ToString());
        }

        /// <summary>
        /// Boots, plays the main two-stations level, buys station tracks and accepts a train. It
        /// then clears the first signal east of the train's waiting position and runs up to 600
        /// frames until the train is more than 100 units further east.
        /// </summary>
        private static LevelDefinition PlayUntilTrainUnderWay()
        {
            Boot();
            LevelDefinition level = Play(Storage.Main, "two-stations");
            BuyStationTracks();
            Game.Train.Train train = AcceptTrain(200);
            float waiting = train.BoardTrain.transform.position.x;
            var exit = Ctx.Deps.NodeRepository.GetSemaphores().Where(s => s.GetBoardNode().transform.position.x > waiting).OrderBy(s => s.GridPoint.x).First();
            Click(exit.GetBoardNode().transform.position);
            EngineLoop.RunUntil(() => train.BoardTrain.transform.position.x > waiting + 100f, 600);
            Assert.True(train.BoardTrain.transform.position.x > waiting + 100f);
            return level;
        }
    }
}
