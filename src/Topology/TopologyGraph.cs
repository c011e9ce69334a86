/*
 * Holds a graph's nodes indexed by their value, with lookups for nodes, for neighbour values and
 * for the connection between two values.
 */
using System.Collections.Generic;
using System.Linq;
#nullable enable
namespace Game.Topology
{
    public class TopologyGraph<T, U>
    {
        public Dictionary<T, TopologyNode<T, U>> NodesIdx { get; private set; }
        /// <summary>
        /// Builds a new set on every read, so HasNodes also copies all nodes.
        /// </summary>
        public HashSet<TopologyNode<T, U>> Nodes => new(NodesIdx.Values);

        public TopologyGraph(HashSet<TopologyNode<T, U>>? nodes = null)
        {
            nodes ??= new HashSet<TopologyNode<T, U>>();
            // ToDictionary throws if two given nodes share a value, because each value keys
            // exactly one node.
            NodesIdx = nodes.ToDictionary(node => node.Value);
        }

        public TopologyNode<T, U> CreateNodeIfAbsent(T value)
        {
            if (!NodesIdx.ContainsKey(value))
            {
                NodesIdx[value] = new TopologyNode<T, U>(value);
            }

            return NodesIdx[value];
        }

        public IEnumerable<T> Neighbours(T node)
        {
            // An unknown value gives an empty sequence rather than an exception.
            return NodesIdx.ContainsKey(node)
                ? NodesIdx[node].Neighbours.Keys.Select(n => n.Value)
                : Enumerable.Empty<T>();
        }

        public TopologyConnection<T, U>? Connection(T origin, T destination)
        {
            // Null is returned if either value is missing or if there is no edge from origin to
            // destination.
            if (!NodesIdx.ContainsKey(origin))
            {
                return null;
            }

            if (!NodesIdx.ContainsKey(destination))
            {
                return null;
            }

            var destinationNode = NodesIdx[destination];
            var originNode = NodesIdx[origin];

            if (!originNode.Neighbours.ContainsKey(destinationNode))
            {
                return null;
            }

            return originNode.Neighbours[destinationNode];
        }

        public bool HasNodes()
        {
            return Nodes.Count > 0;
        }
    }
}
