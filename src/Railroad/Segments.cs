/*
 * Index-aligned lists of nodes with start and end offsets that describe a stretch of track.
 * Recalculate walks from a connection towards a point over a given distance and rebuilds the
 * lists, keeping a snapshot of the previous nodes. UpdateDiff then compares the two to fill
 * AddedNodes and RemovedNodes, so it belongs after Recalculate. Reverse flips the stretch to the
 * other travel direction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Railroad
{
    public class Segments : ReadonlySegments
    {
        /// <summary>
        /// nodes, starts and ends stay index-aligned; Add and Clear change all three together.
        /// </summary>
        private readonly List<Node> nodes = new List<Node>();
        /// <summary>
        /// The node list from before the latest Recalculate, which UpdateDiff compares against.
        /// </summary>
        private readonly List<Node> oldNodes = new List<Node>();
        public new List<Node> Nodes
        {
            get { return nodes; }
        }

        private readonly List<float> starts = new List<float>();

        public new List<float> Starts
        {
            get { return starts; }
        }

        private readonly List<float> ends = new List<float>();

        public new List<float> Ends
        {
            get { return ends; }
        }

        private readonly List<Node> addedNodes = new List<Node>();
        public new List<Node> AddedNodes
        {
            get { return addedNodes; }
        }

        private readonly List<Node> removedNodes = new List<Node>();
        public new List<Node> RemovedNodes
        {
            get { return removedNodes; }
        }

        private bool diffUpdated;

        public void Recalculate(Connection node, float offset, float distance, Point towards, Node first = null)
        {
            // The snapshot is taken before Clear, which would otherwise lose the previous nodes.
            oldNodes.Clear();
            diffUpdated = false;
            oldNodes.AddRange(nodes);
            Clear();
            // An optional leading node is recorded with a zero-length span.
            if (first != null)
            {
                nodes.Add(first);
                starts.Add(0);
                ends.Add(0);
            }

            if (node == null)
            {
                return;
            }

            var next = towards;

            if (distance <= 0)
            {
                return;
            }

            // The offset is consumed across nodes. Example: offset 30 over nodes of lengths 20 and
            // 50 skips the first, leaving 10, and the second then has 40 usable.
            var currentOffset = offset;
            var restInSegment = distance;
            do
            {
                var nodeLength = node.Length;
                var originalOffset = currentOffset;
                if (currentOffset > 0f)
                {
                    if (nodeLength < currentOffset)
                    {
                        currentOffset -= nodeLength;
                    }
                    else
                    {
                        nodeLength -= currentOffset;
                        currentOffset = 0;
                    }
                }

                if (currentOffset <= 0)
                {
                    var max = Mathf.Min(restInSegment, nodeLength);
                    float start, end;
                    // Heading towards EndPoints[0], offsets count down from the far end. Example:
                    // Length 50, offset 10, max 15 gives 25..40; the other direction gives 10..25.
                    if (next == node.EndPoints[0])
                    {
                        end = node.Length - originalOffset;
                        start = end - max;
                    }
                    else
                    {
                        start = originalOffset;
                        end = start + max;
                    }

                    Add(node, start, end);

                    restInSegment -= max;
                    // The point between two segments is added with a zero span only when distance
                    // remains.
                    if (next != null && restInSegment > 0)
                    {
                        Add(next, 0f, 0f);
                    }
                }

                // Advance to the continuing connection beyond the point, then to that connection's
                // far point. A dead end makes node null, which ends the loop.
                if (next != null)
                {
                    var nextConnection = next.GetNextInPath(node);
                    if (nextConnection != null)
                    {
                        next = nextConnection.GetNextInPath(next);
                    }

                    node = nextConnection;
                }
            } while (node != null && restInSegment > 0);
        }

        /// <summary>
        /// Compares node lists with List.Contains, so the cost grows with the product of both
        /// sizes.
        /// </summary>
        public void UpdateDiff()
        {
            addedNodes.Clear();
            removedNodes.Clear();
            foreach (var oldNode in oldNodes)
            {
                if (!nodes.Contains(oldNode))
                {
                    removedNodes.Add(oldNode);
                }
            }

            foreach (var newNode in nodes)
            {
                if (!oldNodes.Contains(newNode))
                {
                    addedNodes.Add(newNode);
                }
            }

            diffUpdated = true;
        }

        public void Clear()
        {
            nodes.Clear();
            ends.Clear();
            starts.Clear();
        }

        public int Count
        {
            get { return Nodes.Count; }
        }

        public float Length(int idx)
        {
            return ends[idx] - starts[idx];
        }

        private void Add(Node node, float start, float end)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException(nameof(node));
            }

            nodes.Add(node);
            starts.Add(start);
            ends.Add(end);
        }

        /// <summary>
        /// Reverses all three lists together and mirrors each offset from the other end. Example:
        /// Length 50 with 10..25 becomes start 40 and end 25.
        /// </summary>
        public void Reverse()
        {
            nodes.Reverse();
            starts.Reverse();
            ends.Reverse();
            for (var i = 0; i < nodes.Count; i++)
            {
                starts[i] = nodes[i].Length - starts[i];
                ends[i] = nodes[i].Length - ends[i];
            }
        }

        /// <summary>
        /// Equal only when nodes and both offset lists match element by element in order.
        /// </summary>
        private bool Equals(Segments other)
        {
            return nodes.SequenceEqual(other.nodes)
                   && starts.SequenceEqual(other.starts) && ends.SequenceEqual(other.ends);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Segments)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((nodes != null ? nodes.GetHashCode() : 0) * 397
                        ^ (starts != null ? starts.GetHashCode() : 0)) * 397 ^ (ends != null ? ends.GetHashCode() : 0);
            }
        }
    }
}
