/*
 * Registry of every railroad node on the loaded board, indexed by node name. AddNode and
 * RemoveNode keep separate lists of semaphores, coach yards and auto blocks in step with the name
 * index. The nested saved form snapshots every node and, on load, writes each snapshot back onto
 * the node of the same name already present on the board.
 */
using System;
using Game.Context;
using Game.Railroad;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game
{
    public class NodeRepository : MonoBehaviour, INodeRepository
    {
        /// <summary>
        /// Static counter, reset to 0 by Clear.
        /// </summary>
        public static int NodeNum = 0;

        /// <summary>
        /// We don't need to access nodes by name that often, game is full of Node objects references,
        /// but we sometimes need this for saving and loading a game save.
        /// </summary>
        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();

        /// <summary>
        /// We iterate over semaphores quite a bit as well.
        /// </summary>
        private readonly List<Semaphore> semaphores = new List<Semaphore>();

        /// <summary>
        /// We iterate over coach yars sometimes to find a place for a spawning train.
        /// </summary>
        private readonly List<CoachYard> coachYards = new List<CoachYard>();

        /// <summary>
        /// And auto blocks for Dispatch/Signal modes.
        /// </summary>
        private readonly List<AutoBlock> autoBlocks = new List<AutoBlock>();


        [Serializable]
        public class SavedNodeRepository
        {
            /// <summary>
            /// One full snapshot per registered node, in the dictionary's enumeration order.
            /// </summary>
            private readonly List<SavedNodeFull> nodes;

            private SavedNodeRepository()
            {
            }

            public SavedNodeRepository(NodeRepository nodeRepository)
            {
                nodes = nodeRepository.nodes.Values
                    .Select(node => new SavedNodeFull(node))
                    .ToList();
            }

            public void Load(NodeRepository nodeRepository)
            {
                nodes.ForEach(savedNode => {
                    // Old-format names are mapped to current names before lookup. Nodes absent
                    // from the board are skipped with a warning, and each loaded node's board node
                    // is refreshed.
                    savedNode.Name = SavedNodeNameReference.FixOldNames(savedNode.Name);
                    var node = GetSavedNode(nodeRepository, savedNode.Name);
                    if (node == null) return;
                    savedNode.Load(node, nodeRepository);
                    if (node.GetBoardNode() != null) {
                        node.GetBoardNode().Refresh();
                    }
                });
            }

            private Node GetSavedNode(NodeRepository nodeRepository, string name)
            {
                var node = nodeRepository.GetNodeByName(name);
                if (node == null) {
                    Debug.LogWarning($"Saved node not found in loaded board: {name}");
                    return null;
                }
                return node;
            }
        }

        public Node GetNodeByName(string nodeName)
        {
            // Unknown names return null with a warning rather than throwing.
            if (nodes.ContainsKey(nodeName)) return nodes[nodeName];
            Debug.LogWarning($"Node {nodeName} not found.");
            return null;
        }

        public bool Contains(Node node)
        {
            return nodes.ContainsKey(node.Name);
        }

        public bool Contains(string nodeName)
        {
            return nodes.ContainsKey(nodeName);
        }

        public void AddNode(Node node)
        {
            // A duplicate name logs a warning, and the newer node replaces the old dictionary
            // entry.
            if (nodes.ContainsKey(node.Name)) {
                Debug.LogWarning($"Node: {node.Name} is already in node repository");
                nodes.Remove(node.Name);
            }

            nodes.Add(node.Name, node);

            if (node is Semaphore semaphore)
                semaphores.Add(semaphore);

            if (node is CoachYard yard)
                coachYards.Add(yard);

            if (node is AutoBlock autoBlock)
                autoBlocks.Add(autoBlock);
        }

        public void RemoveNode(Node node)
        {
            // Unlike AddNode, an unknown name throws ArgumentException. A known node is removed
            // from the dictionary and from its typed list, then destroyed.
            if (!nodes.ContainsKey(node.Name))
                throw new ArgumentException($"Node: {node.Name} not found in node repository");

            nodes.Remove(node.Name);

            if (node is Semaphore semaphore)
                semaphores.Remove(semaphore);
            
            if (node is CoachYard yard) 
                coachYards.Remove(yard);

            if (node is AutoBlock autoBlock)
                autoBlocks.Remove(autoBlock);

            node.Destroy();
        }

        public void Clear()
        {
            // Every node is destroyed before all collections are emptied, so nothing registered
            // stays behind.
            foreach (var nodePair in nodes) {
                nodePair.Value.Destroy();
            }

            nodes.Clear();
            semaphores.Clear();
            coachYards.Clear();
            autoBlocks.Clear();
            NodeNum = 0;
        }

        /// <summary>
        /// GetNodes returns a new list, while the typed getters return the live internal lists, so
        /// changes to those alter the repository.
        /// </summary>
        public List<Node> GetNodes() => nodes.Values.ToList();

        public List<Semaphore> GetSemaphores() => semaphores;

        public List<CoachYard> GetCoachYards() => coachYards;

        public List<AutoBlock> GetAutoBlocks() => autoBlocks;
    }
}
