using System.Linq;
using Game;
using Game.Board;
using Game.Context;
using Game.Hud.Detail;
using Game.Hud.Detail.StationPanel;
using Game.Railroad;
using Game.Time;
using UnityEngine;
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
            Sign("Alpha", 3);
            Assert.True(detail.StationDetail.IsShown());
            PointerClick(detail.StationDetail.AutoAcceptToggle);
            Assert.False(alpha.AutoAccept);
            time.Time25();
            var spawn = (TrainSpawnController)deps.GameControllers.TrainSpawnController;
            EngineLoop.RunUntil(() => spawn.WaitingTrains.Count > 0, 600);
            Game.Train.Train train = spawn.WaitingTrains.Single();
            EngineLoop.Run(100);
            Assert.False(train.OnBoard);

            PointerClick(detail.StationDetail.AutoAcceptToggle);
            EngineLoop.RunUntil(() => train.OnBoard && train.CurrentSpeed == 0f, 600);
            Assert.True(train.OnBoard);

            Click(train.BoardTrain.GetBounds().center, 3);
            Assert.True(detail.TrainDetail.IsShown());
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
            BoardNode[] deadEnds = central.Tracks.Values.Where(t => t != null && t.DeadEnds.Count() == 1).Select(t => t.GetBoardNode()).ToArray();
            Sign("Central", 3);
            PointerClick(Ctx.Deps.DetailPanel.StationDetail, nameof(StationDetail.HighlightDeadEnds));
            Assert.Equal(6, deadEnds.Count(n => n.State == VisualState.HighlightedForRouteDestination));
            PointerClick(Ctx.Deps.DetailPanel.StationDetail, nameof(StationDetail.HighlightDeadEnds));
            Assert.All(deadEnds, n => Assert.Equal(VisualState.Normal, n.State));
        }
    }
}
