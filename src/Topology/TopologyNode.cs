/*
 * A graph node holding a non-null value and a map from each neighbour to the connection that joins
 * them.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using JetBrains.Annotations;
using RailroadDirection = Game.Railroad.RailroadDirection;
#nullable enable
namespace Game.Topology
{
    public class TopologyNode<T,U>
    {
        public T Value;
        public Dictionary<TopologyNode<T,U>, TopologyConnection<T,U>> Neighbours = new();

        public TopologyNode([NotNull] T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            Value = value;
        }

        public void AddConnection(TopologyNode<T,U> otherNode, RailroadDirection outgoingDirectionFromThisNode, RailroadDirection outgoingDirectionFromOtherNode, float preciseLength, List<U>? connectionValues = null)
        {
            // An existing edge that is no longer than the new one is kept, so repeated calls keep
            // the shortest length.
            if (Neighbours.ContainsKey(otherNode) && Neighbours[otherNode].PreciseLength <= preciseLength)
            {
                return;
            }
            var connection = new TopologyConnection<T,U>(preciseLength, false, new[] { this, otherNode },
                new[] { outgoingDirectionFromThisNode.Opposite(), outgoingDirectionFromOtherNode.Opposite() }, connectionValues);
            // The same connection object goes into both maps, which makes the edge undirected.
            Neighbours[otherNode] = connection;
            otherNode.Neighbours[this] = connection;
        }

        public override string ToString()
        {
            return "TopologyNode<T>-" + Value;
        }
    }
}
