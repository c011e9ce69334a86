/*
 * Describes one edge between two topology nodes: its ends, the stored direction at each end, its
 * length, its attached values and whether it is a forced reversal.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
#nullable enable
// ReSharper disable MemberCanBePrivate.Global
namespace Game.Topology
{
    public class TopologyConnection<T,U>
    {
        public readonly TopologyNode<T,U>[] Ends;
        public readonly RailroadDirection[] EndDirections;
        
        public readonly float PreciseLength;
        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public int Length => (int)Math.Round(PreciseLength);
        public readonly List<U> Values = new();
        public readonly bool Reversed;

        public TopologyConnection(float preciseLength, bool reversed, TopologyNode<T,U>[] ends, RailroadDirection[] endDirections,
            List<U>? connectionValues = null)
        {
            Ends = ends;
            EndDirections = endDirections;
            if (connectionValues != null)
                Values.AddRange(connectionValues);

            PreciseLength = preciseLength;
            Reversed = reversed;
        }

        /// <summary>
        /// Returns the opposite of the stored end direction, undoing the flip that
        /// TopologyNode.AddConnection applies when storing directions. Any node that is not an end
        /// throws.
        /// </summary>
        public RailroadDirection OutgoingDirection(TopologyNode<T, U> end) =>
            end == Ends[0] ? EndDirections[0].Opposite() :
            end == Ends[1] ? EndDirections[1].Opposite() :
            throw new ArgumentException("Not one of ends of this connection: " + end);
    }
}
