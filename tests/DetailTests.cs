/*
 * Drives the game's detail panels the way a player does: each test boots the game, loads a level
 * from its text, then clicks HUD elements and board positions and pumps engine frames through
 * EngineLoop before checking stations, trains, board nodes, signals and the clock. The tests cover
 * a station's auto-accept and dead-end toggles, a train's reverse and follow toggles, an editor
 * build item's size panel, the Rush Hour benchmark switch, renaming a signal and the debug panel's
 * time jump. Every wait is bounded by a frame count.
 */
using System.Linq;
using Game;
using Game.Board;
using Game.Context;
using Game.Hud.Detail;
using Game.Hud.Detail.NodePanel;
using Game.Hud.Detail.StationPanel;
using Game.Hud.MainMenu;
using Game.Hud.Menu;
using Game.Hud.Score;
using Game.Level;
using Game.LevelEditor;
using Game.Railroad;
using Game.Score;
using Game.Time;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Research = Game.ResearchController.Research;

namespace Tests
{
    public class DetailTests : GameTest
    {
        [Fact]
        public void AStationSetToAutoAcceptTakesItsWaitingTrainWhichIsReversedAndFollowedFromItsDetail()
        {
            Boot();
            PlayText(MainLevelText("two-stations"));
            BuyStationTracks();
            IControllers deps = Ctx.Deps;
            // The research sets every station to take its trains in, while the time stands; Alpha's toggle sets it back.
            var time = (TimeController)deps.GameControllers.TimeController;
            time.TimeZero();
            deps.ResearchController.CompleteResearch(Research.AutomationAutoAccept);
            Station alpha = deps.StationRepository.GetStationByName("Alpha");
            DetailPanel detail = deps.GameControllers.DetailPanel;
            // A click on Alpha's sign opens its station detail, and the toggle click that follows
            // turns Alpha's auto-accept off again.
            Sign("Alpha", 3);
            Assert.True(detail.StationDetail.IsShown());
            PointerClick(detail.StationDetail.AutoAcceptToggle);
            Assert.False(alpha.AutoAccept);
            time.Time25();
            var spawn = (TrainSpawnController)deps.GameControllers.TrainSpawnController;
            // Waits up to 600 frames for a train to queue; Single then requires exactly one
            // waiting train.
            EngineLoop.RunUntil(() => spawn.WaitingTrains.Count > 0, 600);
            Game.Train.Train train = spawn.WaitingTrains.Single();
            // A hundred more frames with auto-accept off must leave the train off the board.
            EngineLoop.Run(100);
            Assert.False(train.OnBoard);

            PointerClick(detail.StationDetail.AutoAcceptToggle);
            // With auto-accept back on, Alpha takes the waiting train. The wait ends only once the
            // train is on the board and standing still, so the click on its bounds below hits it
            // where it stopped.
            EngineLoop.RunUntil(() => train.OnBoard && train.CurrentSpeed == 0f, 600);
            Assert.True(train.OnBoard);

            // Clicking the centre of the train's bounds selects it and opens its detail.
            Click(train.BoardTrain.GetBounds().center, 3);
            Assert.True(detail.TrainDetail.IsShown());
            // The heading is kept so the reverse toggle can be checked to change it.
            Point heading = train.HeadsTowards;
            PointerClick(detail.TrainDetail.ReverseToggle);
            Assert.NotEqual(heading, train.HeadsTowards);
            PointerClick(detail.TrainDetail.FocusToggle);
            Assert.Equal(train, deps.CameraController.FollowedTrain);
        }

        [Fact]
        public void AStationsDeadEndToggleHighlightsItsPlatformsThatEndAtABufferAndClearsThem()
        {
            Boot();
            PlayText(MainLevelText("platformSelectorTutorial"));
            EngineLoop.Run(5);
            Station central = Ctx.Deps.StationRepository.GetStationByName("Central");
            // Collects the board nodes of Central's platforms that have exactly one dead end;
            // empty platform slots in Tracks are null and skipped.
            BoardNode[] deadEnds = central.Tracks.Values.Where(t => t != null && t.DeadEnds.Count() == 1).Select(t => t.GetBoardNode()).ToArray();
            Sign("Central", 3);
            // The toggle is reached through its handler name. The first click marks six of those
            // nodes as highlighted for a route destination, and a second click sets every one back
            // to Normal.
            PointerClick(Ctx.Deps.DetailPanel.StationDetail, nameof(StationDetail.HighlightDeadEnds));
            Assert.Equal(6, deadEnds.Count(n => n.State == VisualState.HighlightedForRouteDestination));
            PointerClick(Ctx.Deps.DetailPanel.StationDetail, nameof(StationDetail.HighlightDeadEnds));
            Assert.All(deadEnds, n => Assert.Equal(VisualState.Normal, n.State));
        }

        [Fact]
        public void AnEditorsAutoBlockSizeARushHourBenchmarkAndASignalsNameFollowThePlayersClicksAndTyping()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            CreateLevel(editor, "Blocks");
            PointerClick(editor.EditorGameButtons.BuildButton);
            BuildingButton autoBlock = editor.EditorGameButtons.BuildButtons.GetComponentsInChildren<BuildingButton>().Single(b => b.BuildingItem.Id == "autoBlock");
            PointerClick(autoBlock.GetComponent<UIElements.MultiTargetButton>());
            AutoBlockSizePanel size = autoBlock.GetComponentInChildren<AutoBlockSizePanel>();
            // After Decrease the field shows 1, and each plus press adds one, giving 3.
            PointerClick(size.DecreaseSize);
            Assert.Equal("1", size.AutoblockSize.text);
            PointerClick(size, nameof(AutoBlockSizePanel.AutoBlockPlusClicked));
            PointerClick(size, nameof(AutoBlockSizePanel.AutoBlockPlusClicked));
            Assert.Equal("3", size.AutoblockSize.text);
            // Escape is pressed at most three times and stops as soon as the pause menu shows; its
            // Main Menu item then returns to the menu.
            for (int i = 0; i < 3 && !editor.EditorPauseController.IsShown(); i++)
            {
                Escape();
            }
            PointerClick(Element(editor.EditorPauseController, nameof(editor.EditorPauseController.MainMenu)));
            WaitForMenu();

            PlayerSettings.SetPlayedWavesOfChaos(true);
            Play(Storage.Main, "prague-waves");
            EngineLoop.Run(5);
            BenchmarkTimePanel benchmark = Object.FindObjectOfType<BenchmarkTimePanel>();
            // Each switch click moves the benchmark on to the next domain, Global to Personal and
            // Personal to Friends, and the Friends switch is left showing.
            PointerClick(benchmark.SwitchBenchmarkGlobal);
            PointerClick(benchmark.SwitchBenchmarkPersonal);
            Assert.True(benchmark.SwitchBenchmarkFriends.gameObject.activeSelf);
            Assert.Equal(IWavesScore.BenchmarkDomain.Friends, Ctx.Deps.InterfaceController.BestScoreDomain);

            GameController game = Object.FindObjectOfType<GameController>();
            PlayText(MainLevelText("two-stations"));
            // The new level replaces the running one. The old GameController reads as null under
            // Unity's overloaded equality once it is destroyed, and only then is the new game
            // awaited.
            EngineLoop.RunUntil(() => game == null, 600);
            WaitForGame();
            IControllers deps = Ctx.Deps;
            Semaphore signal = deps.NodeRepository.GetSemaphores().First();
            // With the action modifier held, a click on the signal shows its detail.
            deps.InputActions.Modifiers.ActionModifier.StandInSetValue(1f);
            Click(signal.GetBoardNode().transform.position, 3);
            deps.InputActions.Modifiers.ActionModifier.StandInSetValue(0f);
            NodeDetailPanel node = deps.DetailPanel.NodeDetailPanel;
            string name = node.Title.text;
            Assert.True(node.IsShown());
            // Hovering the title must hit the title itself and set a highlight; starting the name
            // edit clears that highlight.
            Assert.Equal(node.Title.gameObject, EventSystem.PointerMove(node.Title.transform.position));
            Assert.NotNull(MainControllerHolder.Current.Highlighted);
            PointerClick(node, nameof(NodeDetailPanel.EditNameClicked));
            Assert.Null(MainControllerHolder.Current.Highlighted);
            Assert.True(node.EditBox.gameObject.activeSelf);
            // An empty name leaves the old title in place; a real name then sets both the title
            // and the signal's FriendlyName.
            Type(node.EditBox, "");
            Assert.Equal(name, node.Title.text);
            PointerClick(node, nameof(NodeDetailPanel.EditNameClicked));
            Type(node.EditBox, "Home signal");
            Assert.Equal("Home signal", node.Title.text);
            Assert.Equal("Home signal", signal.FriendlyName);

            // The debug panel's key brings it out; its time jump moves the clock on a quarter of an hour.
            Perform(deps.InputActions.UiControls.ShowDebugPanel, 1f);
            var time = (TimeController)deps.GameControllers.TimeController;
            // The clock is stopped before it is read, so only the jump can move it between the
            // read and the check.
            time.TimeZero();
            System.TimeSpan now = time.CurrentTime;
            DebugPanel debug = ((GameButtons)deps.GameButtons).DebugPanel;
            PointerClick(debug, nameof(DebugPanel.TimeJump));
            Assert.Equal(now.Add(System.TimeSpan.FromMinutes(15)), time.CurrentTime);
            // Pressed again, the key puts the panel away.
            Perform(deps.InputActions.UiControls.ShowDebugPanel, 1f);
            Assert.False(debug.IsShown());
        }
    }
}
