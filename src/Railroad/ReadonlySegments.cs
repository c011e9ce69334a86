/*
 * Declares read access to parallel lists of segment Nodes, start values and end values, with Count
 * and a per-index Length.
 */
using System.Collections.Generic;

namespace Game.Railroad
{
    public interface ReadonlySegments
    {
        public int Count { get; }
        public List<Node> Nodes { get; }
        public List<float> Starts { get; }
        public List<float> Ends { get; }
        public float Length(int i);
    }
}
