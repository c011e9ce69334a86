/*
 * Serializable reference that stores a node by its name and resolves it through the node
 * repository in the global context. Before lookup, the stored name goes through FixOldNames.
 */
using JetBrains.Annotations;

namespace Game.Railroad
{
    [System.Serializable]
    public class SavedNodeNameReference : SavedNodeReference
    {
        public string NameReference;

        private SavedNodeNameReference()
        {
        }

        /// <summary>
        /// A null node leaves NameReference null, and GetNode then returns null.
        /// </summary>
        public SavedNodeNameReference(Node node)
        {
            if (node == null)
            {
                return;
            }

            NameReference = node.Name;
        }

        [CanBeNull]
        public Node GetNode()
        {
            if (string.IsNullOrEmpty(NameReference))
            {
                return null;
            }

            return Game.Context.Ctx.Deps.NodeRepository.GetNodeByName(FixOldNames(NameReference));
        }

        /// <summary>
        /// Replaces substrings anywhere in the name, so for example "StationSensor3" becomes
        /// "DepartureSensor3".
        /// </summary>
        public static string FixOldNames(string name)
        {
            return name.Replace("StationSelector", "RoutingSensor")
                .Replace("PlatformSelector", "ArrivalSensor")
                .Replace("StationSensor", "DepartureSensor");
        }
    }
}
