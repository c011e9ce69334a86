/*
 * A junction or end point of the track graph, holding the connections that meet at it.
 * GetNextInPath and GetDirections pick the connections that continue from an incoming one.
 * PathToNextSemaphore alternates GetNextInPath on points and on connections to walk the line
 * point, connection, point. The walk ends at a dead end, at a semaphore facing the walk, or on a
 * repeated node. Subclasses override the routing hooks at the end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Train;

namespace Game.Railroad
{
    public abstract class Point : Node
    {
        /// <summary>
        /// Kept in insertion order; GetNextInPath only looks at the first two entries.
        /// </summary>
        public readonly List<Connection> Connections = new List<Connection>();

        public override HashSet<Node> GetNeighbours()
        {
            return new HashSet<Node>(Connections);
        }

        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            // A point with a single neighbour is a track end, so a train arriving from that
            // neighbour gets TrackEnd.
            if (GetNeighbours().Count == 1
                && previousNode == GetNeighbours().First())
            {
                return StopReason.TrackEnd;
            }

            return base.ShallTrainStopHere(train, previousNode);
        }

        public abstract Vector2 GridPoint { get; }

        public virtual IEnumerable<Connection> GetDirections(Connection from)
        {
            foreach (var connection in Connections)
            {
                if (connection != from)
                {
                    yield return connection;
                }
            }
        }

        /// <summary>
        /// With exactly one connection this returns null. Otherwise it returns whichever of the
        /// first two connections is not from, and any further connections are ignored.
        /// </summary>
        public virtual Connection GetNextInPath(Connection from)
        {
            if (Connections.Count != 1)
            {
                return Connections[0] != from ? Connections[0] : Connections[1];
            }

            return null;
        }

        public virtual void AddConnection(Connection connection)
        {
            Connections.Add(connection);
        }

        public virtual void RemoveConnection(Connection connection)
        {
            Connections.Remove(connection);
        }

        /// <summary>
        /// The new connection is appended at the end, so replacing can change which connection
        /// GetNextInPath returns.
        /// </summary>
        public virtual void ReplaceConnection(Connection oldConnection, Connection newConnection)
        {
            Connections.Remove(oldConnection);
            Connections.Add(newConnection);
        }

        public List<Node> PathToNextSemaphore(Connection previous)
        {
            Connection toFollow = null;
            // A point with one connection and no previous connection starts by following that
            // connection.
            if (Connections.Count == 1 && previous == null)
            {
                toFollow = Connections.First(connection => connection != null);
            }

            var next = (Point)this;
            var collected = new List<Node>();
            do
            {
                // toFollow applies only to the first iteration; it is cleared below.
                var nextConnection = previous == null && toFollow != null ? toFollow : next.GetNextInPath(previous);
                collected.Add(next);
                if (nextConnection != null)
                {
                    collected.Add(nextConnection);
                }
                next = nextConnection?.GetNextInPath(next);
                previous = nextConnection;
                toFollow = null;
                if (next == null)
                {
                    break;
                }

                // The stopping semaphore is not added. Example: A, c1, B, c2 reaching S that acts
                // from c2 returns A, c1, B, c2. A node already collected also ends the loop, which
                // stops cycles.
                if (next is Semaphore semaphore && semaphore.IsActingFrom(previous))
                {
                    break;
                }
            } while (!collected.Contains(next));

            return collected;
        }

        /**
         * Notice this semantical change - node is final destination for routed train.
         * The train should accept to depart in the direction it came from.
         */
        public virtual bool IsDestinationForRouting(Connection incomingConnection) => false;

        /**
         * Use only for BFS where all incoming connections are checked by BFS, and single
         * aspect node says Proceed the whole State should be considered Proceed.
         */
        public virtual bool IsBfsTerminal(Connection incomingConnection) => false;
    }
}
