/*
 * Saves and restores a connection's speed limit index on top of the shared node state; Load
 * restores it only when the target node is a Connection.
 */
using System;

namespace Game.Railroad
{
    [Serializable]
    public class SavedConnectionState : SavedNodeState
    {
        public int MaxSpeedIdx;

        protected SavedConnectionState() {}

        public SavedConnectionState(Connection connection) : base(connection)
        {
            MaxSpeedIdx = connection.MaxSpeedIdx;
        }

        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);
            if (toNode is not Connection connection) return;
            connection.MaxSpeedIdx = MaxSpeedIdx;
        }
    }
}
