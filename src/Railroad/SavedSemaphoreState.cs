/*
 * Save record for a semaphore's routing. It stores the current route followed by the auto-route
 * queue as connection names in Connected, plus the perpetual flag. Load looks each name up in the
 * node repository to rebuild the route, the queue and perpetual mode.
 */
using System.Collections.Generic;
using System.Linq;

namespace Game.Railroad
{
    [System.Serializable]
    public class SavedSemaphoreState : SavedNodeState
    {
        public SavedSemaphoreState(Semaphore semaphore) : base(semaphore)
        {
            // Index 0 always holds CurrentRouteTo, even when that is null, so queued routes start
            // at index 1.
            var allConnections = new List<Connection> { semaphore.CurrentRouteTo }.Concat(semaphore.AutoRouteQueue);
            
            Connected = allConnections.Select(c => c?.Name).ToArray();
            PerpetualAutoRoute = semaphore.PerpetualAutoRouteTo != null;
        }

        private SavedSemaphoreState()
        {
        }

        public readonly string[] Connected;
        public readonly bool PerpetualAutoRoute;

        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);

            if (!(toNode is Semaphore semaphore) || Connected == null)
            {
                return;
            }

            if (Connected.Length > 0 && Connected[0] != null)
            {
                semaphore.CurrentRouteTo = (Connection)nodeRepository.GetNodeByName(Connected[0]);
            }

            // Queue entries are re-enqueued in saved order through EnqueueAutoRoute, which also
            // updates the board.
            Connected.Skip(1).Select(nodeName => (Connection)nodeRepository.GetNodeByName(nodeName)).ForEach(
                connection => { semaphore.EnqueueAutoRoute(connection); });
            // This runs after the queue is refilled. Setting PerpetualAutoRouteTo clears the queue
            // and keeps only its first entry.
            if (PerpetualAutoRoute)
            {
                semaphore.PerpetualAutoRouteTo = semaphore.AutoRouteQueue.First();
            }
        }
    }
}
