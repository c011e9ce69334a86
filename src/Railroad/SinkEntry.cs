/*
 * Models the zero-length point where a regular track meets a Sink. Every route and breadth-first
 * search ends here, and this point decides whether an arriving train may pass into the sink or
 * must stop.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class SinkEntry : Point
    {
        public BoardSinkEntry BoardSinkEntry;

        private Vector2 gridPoint;
        public Sink Sink;

        public override float Length => 0f;
        public override Vector2 GridPoint => gridPoint;

        /// <summary>
        /// First throws if every connection equals the Sink, so this expects a regular track to be
        /// attached.
        /// </summary>
        public Connection RegularConnection => Connections.First(connection => !connection.Equals(Sink));

        public SinkEntry(BoardSinkEntry boardSinkEntry, Vector2 point, Sink sink)
        {
            gridPoint = point;
            if (boardSinkEntry != null)
            {
                BoardSinkEntry = boardSinkEntry;
                BoardSinkEntry.SinkEntry = this;
            }
            Sink = sink;
        }

        /// <summary>
        /// No onward directions are offered, so path following does not continue past this point.
        /// </summary>
        public override IEnumerable<Connection> GetDirections(Connection from)
        {
            return Enumerable.Empty<Connection>();
        }

        public override BoardNode GetBoardNode() => BoardSinkEntry;
        public override string GetNamePrefix() => "Sink";

        public override bool IsDestinationForRouting(Connection incomingConnection) =>
            true;

        public override bool IsBfsTerminal(Connection incomingConnection) =>
            true;

        /// <summary>
        /// Base stop reasons come first, and a train coming out of the sink passes freely.
        /// Otherwise a train that may leave the board passes unless it is URBAN, which stops for
        /// the coach yard. A train that may not leave stops as an unfinished trial if it is a
        /// prototype, and otherwise for an incomplete schedule.
        /// </summary>
        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            StopReason stopReason = base.ShallTrainStopHere(train, previousNode);
            if (stopReason != StopReason.NoStop)
            {
                return stopReason;
            }

            if (previousNode is Sink)
            {
                return StopReason.NoStop; // Enter the sink
            }

            bool isPrototype = train.IsPrototype;
            return train.CanExitBoard
                ? train.TrainType == TrainType.URBAN ? StopReason.DestinationCoachYard : StopReason.NoStop
                : isPrototype ? StopReason.UnfinishedTrial : StopReason.IncompleteSchedule;
        }
    }
}
