/*
 * Saved form of a node holding its name, friendly name and a state object. Load applies these to a
 * newly created node, and GetNode finds a live node by its name after FixOldNames.
 */
using Game.Context;
using UnityEngine;

namespace Game.Railroad
{
    [System.Serializable]
    public class SavedNodeFull : SavedNodeReference
    {
        public string Name;
        public string FriendlyName;
        public readonly ISavedNodeState InternalState;

        [System.Obsolete("For backward compatibility")]
        private readonly bool? active;

        [System.Obsolete("For backward compatibility")]
        private readonly Node.State? allocationState;

        [System.Obsolete("For backward compatibility")]
        private readonly int? maxSpeedIdx;

        [System.Obsolete("For backward compatibility")]
        private readonly int? usageCount;

        private SavedNodeFull()
        {
        }

        public SavedNodeFull(Node node)
        {
            Name = node.Name;
            FriendlyName = node.FriendlyName;
            InternalState = node.GetSavedState();
        }

        public void Load(Node newNode, INodeRepository nodeRepository)
        {
            // Without a usable friendly name, the name minus "Node:" is used, e.g. Node:Track:3:4
            // gives Track:3:4.
            if (Utils.StringUtils.IsNullEmptyOrWhiteSpace(FriendlyName))
            {
                newNode.FriendlyName = Name.Replace("Node:", "");
            }
            else
            {
                newNode.FriendlyName = FriendlyName;
            }

            if (InternalState != null)
            {
                InternalState.Load(newNode, nodeRepository);
            }

            // The nullable fields are applied after the state object, so any that hold a value
            // take precedence. A Sink is always made active.
            if (newNode is Sink)
            {
                newNode.Active = true;
            }
            else if (active.HasValue)
            {
                newNode.Active = active.Value;
            }

            if (allocationState.HasValue)
            {
                newNode.AllocationState = allocationState.Value;
            }

            // maxSpeedIdx is applied only to connections.
            if (newNode is Connection connectionNode && maxSpeedIdx.HasValue)
            {
                connectionNode.MaxSpeedIdx = maxSpeedIdx.Value;
            }

            if (usageCount.HasValue)
            {
                newNode.UsageCount = usageCount.Value;
            }
        }

        public Node GetNode()
        {
            return Ctx.Deps.NodeRepository.GetNodeByName(SavedNodeNameReference.FixOldNames(Name));
        }
    }
}
