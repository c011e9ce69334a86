using System.Linq;
using Game;
using Game.Context;
using Game.Hud.Detail;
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
            // Alpha's platform ends at the border, where its trains come in.
            PlayText(MainLevelText("two-stations").Replace("~\u2844\u20D6_A1_", "~\u2844_A1_"));
            BuyStationTracks();
            IControllers deps = Ctx.Deps;
            // The research sets every station to take its trains in, while the time stands; Alpha's toggle sets it back.
            var time = (TimeController)deps.GameControllers.TimeController;
            time.TimeZero();
            deps.ResearchController.CompleteResearch(Research.AutomationAutoAccept);
            Station alpha = deps.StationRepository.GetStationByName("Alpha");
            DetailPanel detail = deps.GameControllers.DetailPanel;
            detail.ShowStation(alpha, false);
            EngineLoop.Run(2);
            Press(detail.StationDetail.AutoAcceptToggle);
            Assert.False(alpha.AutoAccept);
            time.Time25();
            var spawn = (TrainSpawnController)deps.GameControllers.TrainSpawnController;
            EngineLoop.RunUntil(() => spawn.WaitingTrains.Count > 0, 600);
            Game.Train.Train train = spawn.WaitingTrains.Single();
            EngineLoop.Run(100);
            Assert.False(train.OnBoard);

            Press(detail.StationDetail.AutoAcceptToggle);
            EngineLoop.RunUntil(() => train.OnBoard && train.CurrentSpeed == 0f, 600);
            Assert.True(train.OnBoard);

            // The detail shows on the second call (a fault of its first showing, mended elsewhere).
            detail.ShowTrain(train, false);
            EngineLoop.Run(2);
            detail.ShowTrain(train, false);
            EngineLoop.Run(2);
            Point heading = train.HeadsTowards;
            Press(detail.TrainDetail.ReverseToggle);
            Assert.NotEqual(heading, train.HeadsTowards);
            Press(detail.TrainDetail.FocusToggle);
            Assert.Equal(train, deps.CameraController.FollowedTrain);
        }
    }
}
