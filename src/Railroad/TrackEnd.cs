/*
 * Dead-end point. It offers no onward directions and no next path element, ends routing and
 * breadth-first searches, and stops any train with the TrackEnd reason.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class TrackEnd : Point
    {
        private Vector2 gridPoint;
        public override float Length => 0;
        public override Vector2 GridPoint => gridPoint;

        public TrackEnd(Vector2 gridPoint)
        {
            this.gridPoint = gridPoint;
        }

        public override IEnumerable<Connection> GetDirections(Connection from) { return Enumerable.Empty<Connection>(); }

        public override BoardNode? GetBoardNode() { return null; }
        public override string GetNamePrefix() { return "Track end"; }

        public override Connection? GetNextInPath(Connection from) { return null; }

        public override void AddConnection(Connection connection)
        {
            base.AddConnection(connection);
        }

        /// <summary>
        /// Returning true for every incoming connection makes a dead end a valid routing target and
        /// a search boundary.
        /// </summary>
        public override bool IsDestinationForRouting(Connection incomingConnection) { return true; }

        public override bool IsBfsTerminal(Connection incomingConnection) { return true; }

        public override StopReason ShallTrainStopHere(Train.Train train, Railroad.Node previousNode) 
            => StopReason.TrackEnd;
    }
}
