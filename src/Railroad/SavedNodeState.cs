/*
 * Snapshot of a node's active flag, allocation state, usage count and inventory flag, written back
 * by Load.
 */
using UnityEngine;

namespace Game.Railroad
{
    [System.Serializable]
    public class SavedNodeState : ISavedNodeState
    {
        protected readonly bool active;
        protected readonly Node.State allocationState;
        protected readonly int usageCount;
        protected readonly bool builtFromInventory;

        protected SavedNodeState()
        {
        }

        public SavedNodeState(Node node)
        {
            active = node.Active;
            allocationState = node.AllocationState;
            usageCount = node.UsageCount;
            builtFromInventory = node.BuiltFromInventory;
        }

        /// <summary>
        /// Writing Active runs Activate or Deactivate when the flag changes, and both setters
        /// refresh the board node.
        /// </summary>
        public virtual void Load(Node toNode, INodeRepository nodeRepository)
        {
            toNode.Active = active;
            toNode.AllocationState = allocationState;
            toNode.UsageCount = usageCount;
            toNode.BuiltFromInventory = builtFromInventory;
        }
    }
}
