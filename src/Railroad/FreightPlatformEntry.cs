using Game.Board;
using UnityEngine;

namespace Game.Railroad
{
    public class FreightPlatformEntry : Point
    {
        public BoardFreightPlatformEntry BoardFreightPlatformEntry;
        public FreightPlatform FreightPlatform;
        public override float Length => 0f;
        public override Vector2 GridPoint => BoardFreightPlatformEntry.GridPoint;

        public FreightPlatformEntry(BoardFreightPlatformEntry boardFreightPlatformEntry, FreightPlatform freightPlatform)
        {
            BoardFreightPlatformEntry = boardFreightPlatformEntry;
            FreightPlatform = freightPlatform;
            boardFreightPlatformEntry.FreightPlatformEntry = this;
        }

        public override BoardNode GetBoardNode()
        {
            return BoardFreightPlatformEntry;
        }

        public override void AfterTrainEntered(Train.Train train)
        {
            base.AfterTrainEntered(train);

            // A train entered into the entrance, so its head left the platform
            if (train.Head.Equals(FreightPlatform)) return;

            // Train head previously at platform is treated as departed
            FreightPlatform.TrainHeadDeparted(train);
        }

        public override void AfterTrainExited(Train.Train train)
        {
            base.AfterTrainExited(train);

            // Arrival counts only once the tail has passed the entrance with the head at the
            // platform.
            if(!train.Head.Equals(FreightPlatform)) return;

            // The head is at the platform, so the whole train is treated as arrived
            FreightPlatform.WholeTrainArrived(train);
        }

        public override string GetNamePrefix()
        {
            return "Freight";
        }

        /// <summary>
        /// Freight entries end both routing and breadth-first search, unlike coach yard entries.
        /// </summary>
        public override bool IsDestinationForRouting(Connection incomingConnection)
        {
            return true;
        }

        public override bool IsBfsTerminal(Connection incomingConnection)
        {
            return true;
        }
    }
}
