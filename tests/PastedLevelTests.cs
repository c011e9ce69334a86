/*
 * Plays a level from its text instead of from stored files, buys the station tracks and takes in
 * one train. It then clears the first signal east of where that train waits and runs frames until
 * the train is more than 300 units further east.
 */
using System.Linq;
using Game.Context;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PastedLevelTests : GameTest
    {
        [Fact]
        public void APastedLevelsTimetableTrainEntersAndRuns()
        {
            Boot();
            PlayText(MainLevelText("two-stations"));
            BuyStationTracks();
            Game.Train.Train train = AcceptTrain(200);
            float waiting = train.BoardTrain.transform.position.x;

            var exit = Ctx.Deps.NodeRepository.GetSemaphores().Where(s => s.GetBoardNode().transform.position.x > waiting).OrderBy(s => s.GridPoint.x).First();
            Click(exit.GetBoardNode().transform.position);
            EngineLoop.RunUntil(() => train.BoardTrain.transform.position.x > waiting + 300f, 600);
            Assert.True(train.BoardTrain.transform.position.x > waiting + 300f);
        }
    }
}
