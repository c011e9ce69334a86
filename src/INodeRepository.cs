/*
 * Stores board nodes, looked up by name or checked by instance or name. It also returns typed
 * lists of semaphores, coach yards and auto blocks.
 */
using System.Collections.Generic;
using Game.Railroad;

namespace Game
{
    public interface INodeRepository
    {
        global::Game.Railroad.Node GetNodeByName(string nodeName);
        bool Contains(Node node);
        bool Contains(string nodeName);
        void AddNode(Node node);
        void RemoveNode(Node node);

        void Clear();
        List<Node> GetNodes();
        List<Semaphore> GetSemaphores();
        List<CoachYard> GetCoachYards();
        List<AutoBlock> GetAutoBlocks();
    }
}
