/*
 * Leaves a level in play through the pause menu's main-menu button. It checks that leaving neither
 * marks the level finished nor loses its state: the level's Play Now row offers the last save, and
 * loading it puts the game clock back at the time read before leaving.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Game;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class LeaveLevelTests : GameTest
    {
        [Fact]
        public void LeavingALevelForTheMenuDoesNotWinItAndContinueResumesIt()
        {
            Boot();
            UnityEngine.Object.FindObjectOfType<MainMenu>().SkipToMenu();
            Play(Storage.Main, "two-stations");
            BuyStationTracks();
            AcceptTrain(200);
            TimeSpan time = Ctx.Deps.GameControllers.TimeController.CurrentTime;

            Escape();
            PointerClick(UnityEngine.Object.FindObjectOfType<PauseController>().MainMenuButton, 0);
            // The save is written on a background thread, so frames run until the menu is back.
            var watch = Stopwatch.StartNew();
            // The loop waits until Menu is the only loaded scene, so the level's scene is gone as
            // well. The 30-second limit is wall-clock time, and the short sleep leaves time to the
            // writing thread between frames.
            while (!(SceneManager.GetActiveScene().name == "Menu" && SceneManager.sceneCount == 1) && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                EngineLoop.Frame();
                Thread.Sleep(1);
            }
            EngineLoop.Run(60);
            Assert.False(Ctx.Deps.StorageController.IsFinished("two-stations"));
            PointerClick(UnityEngine.Object.FindObjectOfType<MainMenu>().PlayNowButton);
            // Filtering on the Play Now category picks the one row meant, because the same level
            // can appear in more than one list.
            LevelListItem row = UnityEngine.Object.FindObjectsOfType<LevelListItem>()
                .Single(r => r.Item?.Uuid == "two-stations" && r.LevelList.DisplayedCategory == LevelCategory.PlayNow);
            Assert.True(row.LastSaveToLoad);

            ClickRow(row);
            EngineLoop.Run(2);
            WaitForGame();
            Assert.Equal(time, Ctx.Deps.GameControllers.TimeController.CurrentTime);
        }
    }
}
