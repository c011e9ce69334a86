/*
 * Plays the two-station timetable level to its victory screen through clicks and checks what that
 * end leaves behind. It checks the score on the victory screen, the score and finished state on
 * the level's menu row, and a fresh start from the restart button. Both tests buy the station
 * tracks before calling PlayToTheEnd, which accepts the timetable's train and lets it run to the
 * level's end.
 */
using System;
using System.Linq;
using Game;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.Railroad;
using Game.Score;
using UnityEngine;
using Utils;
using Xunit;

namespace Tests
{
    public class ScoreTests : GameTest
    {
        [Fact]
        public void ATimetableLevelPlayedToItsEndShowsTheScoreAndKeepsItInTheLevelList()
        {
            Boot();
            UnityEngine.Object.FindObjectOfType<MainMenu>().SkipToMenu();
            LevelDefinition level = Play(Storage.Main, "two-stations");
            IControllers deps = Ctx.Deps;
            var game = UnityEngine.Object.FindObjectOfType<GameController>();

            BuyStationTracks();
            // Saving mid-level, and waiting up to 600 frames for it, gives the later
            // LastSaveToLoad check a save to drop: once the level is finished, its row no longer
            // offers that save.
            game.AutoSave();
            EngineLoop.RunUntil(() => !game.Saving, 600);
            Assert.NotNull(deps.StorageController.LastSave(level, null));
            VictoryScreen victory = PlayToTheEnd();
            int score = deps.GameControllers.IncreasingScore.Score;
            // The full run adds exactly 20 to the level's starting score. The victory screen's
            // Precision text shows the bare number, while the menu row below uses the Score()
            // formatting.
            Assert.Equal(level.InitialScore + 20, score);
            Assert.Equal(score.ToString(), victory.Precision.text);

            PointerClick(victory.MainMenuButton.transform, 0);
            WaitForMenu();
            EngineLoop.Run(60);
            // Single fails if the level is listed more than once in the Timetable category or not
            // at all, so the row checked is unambiguous.
            LevelListItem row = UnityEngine.Object.FindObjectsOfType<LevelListItem>()
                .Single(r => r.Item?.Uuid == "two-stations" && r.LevelList.DisplayedCategory == LevelCategory.Timetable);
            Assert.True(row.ScoreHolder.activeSelf);
            Assert.Equal(score.Score(), row.Score.text);
            Assert.False(row.LastSaveToLoad);
            Assert.True(Ctx.Deps.StorageController.IsFinished("two-stations"));
        }

        [Fact]
        public void ALevelPlayedToItsEndStartsAgainFromTheVictoryScreensRestart()
        {
            Boot();
            Play(Storage.Main, "two-stations");
            BuyStationTracks();
            VictoryScreen victory = PlayToTheEnd();
            TimeSpan end = Ctx.Deps.GameControllers.TimeController.CurrentTime;

            PointerClick(victory.RestartButton.transform, 2);
            WaitForGame();
            EngineLoop.Run(60);
            Assert.Null(UnityEngine.Object.FindObjectOfType<VictoryScreen>());
            // A game time earlier than at the victory shows the level started again instead of
            // resuming where it ended.
            Assert.True(Ctx.Deps.GameControllers.TimeController.CurrentTime < end);
        }

        // The timetable's train accepted and sent through by clicks on its signals, to the level's end.
        private static VictoryScreen PlayToTheEnd()
        {
            Game.Train.Train train = AcceptTrain(200);
            float waiting = train.BoardTrain.transform.position.x;
            // Clicks the first signal, in repository order, whose board node lies to the right of
            // the accepted train's position.
            Click(Ctx.Deps.NodeRepository.GetSemaphores().First(s => s.GetBoardNode().transform.position.x > waiting).GetBoardNode().transform.position);
            // After its terminus at Beta the train leaves the board at Beta's border.
            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<VictoryScreen>()?.IsShown() == true, 3600);
            VictoryScreen victory = UnityEngine.Object.FindObjectOfType<VictoryScreen>();
            Assert.True(victory.IsShown());
            return victory;
        }
    }
}
