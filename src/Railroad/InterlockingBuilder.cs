/*
 * Finds every route from a signal by depth-first search over the alternating chain of points and
 * connections, then registers the results with the interlocking. Build clears the candidates,
 * searches all signals on a worker thread and adds the paths back on the caller's synchronization
 * context. AddPathsFrom does the same synchronously for one signal. After adding, the interlocking
 * is re-sorted, its preferred paths are rebound and a change event is raised.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Context;
using Utils;

namespace Game.Railroad
{
    public class InterlockingBuilder
    {
        public void AddPathsFrom(Semaphore semaphore)
        {
            AddPaths(FindPathsFrom(semaphore));
        }

        public Task Build()
        {
            Ctx.Deps.GameControllers.Interlocking.Clear();
            // If FindPaths throws, reading Result in the continuation rethrows the error wrapped
            // in an AggregateException.
            return Task.Run(FindPaths)
                .ContinueWith(pathFindingTask => AddPaths(pathFindingTask.Result),
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private List<Path> FindPaths()
        {
            var out_paths = new List<Path>();
            foreach (var semaphore in Ctx.Deps.NodeRepository.GetSemaphores())
            {
                if (semaphore.Type == Semaphore.SemaphoreType.None)
                {
                    continue;
                }

                out_paths.AddRange(FindPathsFrom(semaphore));
            }

            return out_paths;
        }

        /// <summary>
        /// Returns an empty list when the signal has no acting direction, no connection leaving
        /// that way or no point beyond it. The origin is put on the route so the search cannot loop
        /// back through it.
        /// </summary>
        private List<Path> FindPathsFrom(Semaphore origin)
        {
            if (origin.ActingFrom == null)
            {
                return new List<Path>();
            }
            
            var outConnection = origin.GetNextInPath(origin.ActingFrom);
            if (outConnection == null)
            {
                return new List<Path>();
            }

            var firstPoint = outConnection.OppositePoint(origin);
            if (firstPoint == null)
            {
                return new List<Path>();
            }
            var route = new List<Node> { origin };
            var pointsEnRoute = new HashSet<Point> { origin };
            var paths = new List<Path>();

            DepthFirstSearch(outConnection, firstPoint, route, pointsEnRoute, paths);
            return paths;
        }

        /// <summary>
        /// After the origin, route alternates connections and points, e.g. [S, C1, P1, C2]. A path
        /// is recorded ending at the connection that reaches a destination point, before that point
        /// is appended. The search may continue past that point unless it is terminal, and points
        /// already on the route are skipped.
        /// </summary>
        private void DepthFirstSearch(Connection incomingConnection, Point point, IList<Node> route,
            ISet<Point> pointsEnRoute, List<Path> result)
        {
            var isEndPoint = point.IsDestinationForRouting(incomingConnection);
            var mustTerminate = point.IsBfsTerminal(incomingConnection);
            route.Add(incomingConnection);

            if (isEndPoint)
            {
                AddPath(route, point, result);
            }

            route.Add(point);

            pointsEnRoute.Add(point);
            if (!mustTerminate)
            {
                foreach (var direction in point.GetDirections(incomingConnection))
                {
                    if (direction == null)
                    {
                        continue;
                    }

                    var point1 = direction.OppositePoint(point);
                    if (point1 == null || pointsEnRoute.Contains(point1))
                    {
                        continue;
                    }

                    DepthFirstSearch(direction, point1, route, pointsEnRoute, result);
                }
            }

            // Backtracking removes the point and its incoming connection.
            pointsEnRoute.Remove(point);
            route.RemoveAt(route.Count - 1);
            route.RemoveAt(route.Count - 1);
        }

        private void AddPath(IList<Node> route, Point searchEndPoint, List<Path> result)
        {
            // The route is copied because the search keeps changing it.
            var finalRoute = new List<Node>(route);
            var path = new Path(
                (Semaphore)finalRoute.First(),
                (Connection)finalRoute.Last(),
                finalRoute,
                searchEndPoint as Semaphore);
            result.Add(path);
        }

        private void AddPaths(List<Path> paths)
        {
            // Origins present before adding are skipped, so a lazy search never duplicates an
            // existing list.
            var existingOrigins = new HashSet<Node>(Ctx.Deps.GameControllers.Interlocking.PossiblePaths.Keys);
            foreach (var path in paths)
            {
                if (!existingOrigins.Contains(path.Origin))
                {
                    Ctx.Deps.GameControllers.Interlocking.AddPath(path);
                }
            }

            Ctx.Deps.GameControllers.Interlocking.SortPaths();
            Ctx.Deps.GameControllers.Interlocking.MatchDefaultPaths();
            Ctx.Deps.EventManager.TriggerInterlockingChanged();
        }
    }
}
