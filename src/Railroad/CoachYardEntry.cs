using Game.Board;
using UnityEngine;

namespace Game.Railroad
{
    public class CoachYardEntry : Point
    {
        public BoardCoachYardEntry BoardCoachYardEntry;
        public CoachYard CoachYard;
        public override float Length => 0f;
        public override Vector2 GridPoint => BoardCoachYardEntry.GridPoint;

        public CoachYardEntry(BoardCoachYardEntry boardCoachYardEntry, CoachYard coachYard)
        {
            BoardCoachYardEntry = boardCoachYardEntry;
            CoachYard = coachYard;
            boardCoachYardEntry.ConnectionEntry = this;
        }

        public override BoardNode GetBoardNode()
        {
            return BoardCoachYardEntry;
        }

        public override void AfterTrainEntered(Train.Train train)
        {
            // A train entered into the entrance, so its head left the coach yard
            if(train.Head.Equals(CoachYard)) return;

            // Train head previously at coach yard is treated as departed
            CoachYard.TrainHeadDeparted(train);
        }

        public override void AfterTrainExited(Train.Train train)
        {
            base.AfterTrainExited(train);

            // Arrival counts only once the tail has passed the entrance with the head inside the
            // yard.
            if(!train.Head.Equals(CoachYard)) return;

            // The head is in the coach yard, so the whole train is treated as arrived
            CoachYard.WholeTrainArrived(train);
        }

        public override string GetNamePrefix()
        {
            return "Coach Yard";
        }

        /// <summary>
        /// Coach yard entries are never routing targets and never stop the search, unlike freight
        /// entries.
        /// </summary>
        public override bool IsDestinationForRouting(Connection incomingConnection)
        {
            return false;
        }

        public override bool IsBfsTerminal(Connection incomingConnection)
        {
            return false;
        }
    }
}
