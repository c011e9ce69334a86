/*
 * Keeps the candidate routes from each signal, sorted shortest first and filled lazily by
 * InterlockingBuilder. It also keeps one preferred path per origin and destination pair. Lookups
 * try the preferred path first, then the candidates. CreatePath allocates the chosen route and
 * sets its switches, and the Deallocate methods free nodes forward up to the first occupied one.
 * After rebuilds and loads, preferred paths are rebound to fresh Path objects by node name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public class Interlocking : MonoBehaviour, IInterlocking
    {
        /// <summary>
        /// Candidate paths per origin, in ascending Length order once sorted.
        /// </summary>
        private readonly Dictionary<Node, List<Path>> possiblePaths = new Dictionary<Node, List<Path>>();
        /// <summary>
        /// Preferred path per origin and destination pair; Clear leaves this table intact so the
        /// entries can be rebound later.
        /// </summary>
        private readonly TwoKeysDictionary<Node, Path> defaultPaths = new TwoKeysDictionary<Node, Path>();
        public Dictionary<Node, List<Path>> PossiblePaths => possiblePaths;

        /// <summary>
        /// Rebinds each preferred path: its nodes are looked up again by name, and the candidate
        /// from the same origin with the same node sequence is flagged default and stored. Entries
        /// with a missing node or no matching candidate are dropped.
        /// </summary>
        public void MatchDefaultPaths()
        {
            var toMatch = defaultPaths.ToList();
            defaultPaths.Clear();
            foreach (var toMatchPath in toMatch)
            {
                var refreshedRoute = toMatchPath.Route
                                                .Select(node => Ctx.Deps.NodeRepository.GetNodeByName(node.Name))
                                                .ToList();
                if (refreshedRoute.All(Utils.ObjectUtils.NotNull))
                {
                    var origin = refreshedRoute.First();
                    if (possiblePaths.ContainsKey(origin))
                    {
                        var matchingPath = possiblePaths[origin]
                            .FirstOrDefault(p => p.Route.SequenceEqual(refreshedRoute));
                        if (matchingPath != null)
                        {
                            matchingPath.IsDefault = true;
                            defaultPaths.Add(matchingPath.Origin, matchingPath.Destination, matchingPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the origin's paths on first use. The filter is lazy, so node states are checked
        /// only when the result is enumerated.
        /// </summary>
        public IEnumerable<Path> GetPossiblePaths(Semaphore origin, bool shunting, bool allowNonFreeNodes,
            bool allowInactiveNodes)
        {
            EnsureKeyWithSearch(origin);
            return possiblePaths[origin].Where(path =>
                path.Origin == origin && path.CanUseForRouting(shunting, allowNonFreeNodes, allowInactiveNodes));
        }

        public IEnumerable<Path> GetPossiblePaths(Semaphore origin, Connection destination, bool shunting,
            bool allowNonFreeNodes, bool allowInactiveNodes)
        {
            EnsureKeyWithSearch(origin);
            return GetPossiblePaths(origin, shunting, allowNonFreeNodes, allowInactiveNodes)
                .Where(path => path.Destination == destination);
        }

        public IEnumerable<Connection> GetPossibleDestinations(Semaphore origin, bool shunting, bool allowNonFreeNodes,
            bool allowInactiveNodes)
        {
            return GetPossiblePaths(origin, shunting, allowNonFreeNodes, allowInactiveNodes)
                .Select(path => path.Destination)
                .Distinct();
        }

        /// <summary>
        /// Returns the preferred path for the pair if it is currently usable. Otherwise it returns
        /// the first usable candidate, which is the shortest once sorted, or null if none
        /// qualifies. Inactive nodes are never allowed here.
        /// </summary>
        [CanBeNull]
        public Path GetPath(Node origin, Node destination, bool shunting, bool allowNonFreeNodes = false)
        {
            EnsureKeyWithSearch(origin);

            if (defaultPaths.Contains(origin, destination))
            {
                var path = defaultPaths.Get(origin, destination);
                if (path.CanUseForRouting(shunting, allowNonFreeNodes, false))
                {
                    return path;
                }
            }

            foreach (var path in possiblePaths[origin])
            {
                if (path.Destination == destination && path.CanUseForRouting(shunting, allowNonFreeNodes, false))
                {
                    return path;
                }
            }

            return null;
        }

        [CanBeNull]
        public Path CreatePath(Semaphore origin, Connection destination, bool shunting)
        {
            var path = GetPath(origin, destination, shunting);
            return CreatePath(path, shunting);
        }

        /// <summary>
        /// Commits a path that passes the checks with only free, active nodes. The path becomes the
        /// preferred one for its pair, its nodes are allocated and its switches set, and the origin
        /// signal records its destination. A null result means nothing was changed.
        /// </summary>
        public Path CreatePath(Path path, bool shunting)
        {
            if (path == null)
            {
                return null;
            }

            if (!path.CanUseForRouting(shunting, false, false))
            {
                return null;
            }

            // RegisterOverride looks the pair up through GetPath, which needs free nodes. It must
            // therefore run before AllocatePath, or this path could no longer be recognised as the
            // existing choice.
            RegisterOverride(path);
            AllocatePath(path);
            path.Origin.CurrentRouteTo = path.Destination;

            if (!shunting)
            {
                return path;
            }

            // Shunting checks pass only for a Track destination, so this cast does not yield null.
            var track = path.Destination as Track;
            track.AllocationState = Node.State.Shunting;
            track.UpdateShunting();
            return path;
        }

        /// <summary>
        /// Route[0] is the origin semaphore, so a switch is never first and idx - 1 is valid. Each
        /// switch joins its neighbours in the route, or the destination if no element follows it.
        /// </summary>
        private static void AllocatePath(Path path)
        {
            for (var idx = 0; idx < path.Route.Count; idx++)
            {
                var node = path.Route[idx];
                node.AllocationState = Node.State.Allocated;

                if (node is Switch @switch)
                {
                    var previous = path.Route[idx - 1];
                    var next = idx + 1 >= path.Route.Count ? path.Destination : path.Route[idx + 1];
                    @switch.SetConnected(previous as Connection, next as Connection);
                    continue;
                }

                // An intermediate signal that does not face the incoming direction is set back to
                // Free and stops acting.
                if (node is Semaphore semaphore && idx != 0)
                {
                    var from = path.Route[idx - 1];
                    if (!semaphore.IsActingFrom(from as Connection))
                    {
                        semaphore.AllocationState = Node.State.Free;
                        semaphore.IsActing = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null if the signal is not acting or nothing could be freed. Otherwise it returns
        /// a new Path from the signal to the last connection of the freed stretch.
        /// </summary>
        public Path DeallocatePath(Semaphore semaphore)
        {
            if (!(semaphore.IsActing))
            {
                return null;
            }

            var path = semaphore.PathToNextSemaphore();
            return DeallocateNodes(path) ? null : new Path(semaphore, path.OfType<Connection>().Last(), path, null);
        }

        /// <summary>
        /// Nothing is freed when the point ahead is a signal acting from the connection being left.
        /// </summary>
        public void DeallocateFromConnection(Connection from, Point towards)
        {
            if (towards is Semaphore semaphore && semaphore.ActingFrom == from)
            {
                return;
            }

            // && binds tighter than ||, so the run continues over non-acting signals or over
            // Allocated nodes.
            var toDeallocate = towards.PathToNextSemaphore(from)
                                      .TakeWhile((node, idx) =>
                                          node is Semaphore semaphore && !semaphore.IsActing ||
                                          node.AllocationState == Node.State.Allocated)
                                      .ToList();
            // Stops at the first switch not connected to the element before it (from, for the
            // first element), leaving that switch and everything after it alone.
            toDeallocate = toDeallocate.TakeWhile((node, idx) =>
                    !(node is Switch @switch)
                    || @switch.Connected.Contains(idx == 0 ? from : toDeallocate[idx - 1]))
                .ToList();
            DeallocateNodes(toDeallocate);
        }

        /// <summary>
        /// Frees the prefix up to the first Occupied node. A true result means that prefix was
        /// empty, which includes empty input.
        /// </summary>
        private static bool DeallocateNodes(IEnumerable<Node> path)
        {
            var toDeallocate = new List<Node>();
            foreach (var node in path)
            {
                if (node.AllocationState == Node.State.Occupied)
                {
                    break;
                }

                toDeallocate.Add(node);
            }

            if (toDeallocate.Count == 0)
            {
                return true;
            }

            toDeallocate = toDeallocate.Where(node => node.AllocationState != Node.State.Occupied).ToList();
            toDeallocate.Where(node => node.AllocationState == Node.State.Allocated ||
                                       node.AllocationState == Node.State.Free)
                .ForEach(node => node.AllocationState = Node.State.Free);
            // A shunting track with exactly one train goes back to Occupied; with any other train
            // count it stays Shunting.
            toDeallocate.OfType<Track>()
                .Where(track => track.AllocationState == Node.State.Shunting && track.Trains.Count == 1)
                .ForEach(track =>
                {
                    track.AllocationState = Node.State.Occupied;
                    track.UpdateShunting();
                });
            return false;
        }

        /// <summary>
        /// The path becomes the only default for its pair unless plain lookup already returns this
        /// same object. The check is a reference comparison, since Path does not overload ==.
        /// </summary>
        private void RegisterOverride(Path path)
        {
            var existingPath = GetPath(path.Origin, path.Destination, false);
            if (path == existingPath)
            {
                return;
            }

            possiblePaths[path.Origin].Where(p => p.Destination == path.Destination)
                .ForEach(p => p.IsDefault = false);
            defaultPaths.Add(path.Origin, path.Destination, path);
            path.IsDefault = true;
        }

        private void EnsureKey(Node origin)
        {
            if (possiblePaths.ContainsKey(origin))
            {
                return;
            }

            possiblePaths[origin] = new List<Path>();
        }

        /// <summary>
        /// For a semaphore not yet known, this runs a search for that signal alone and sorts the
        /// result. Otherwise, or if the search registered nothing, it stores an empty list so the
        /// indexer never fails and the search is not repeated.
        /// </summary>
        private void EnsureKeyWithSearch(Node origin)
        {
            if (possiblePaths.ContainsKey(origin))
            {
                return;
            }

            if (origin is Semaphore semaphore)
            {
                new InterlockingBuilder().AddPathsFrom(semaphore);
                if (possiblePaths.ContainsKey(origin))
                {
                    SortPaths(possiblePaths[origin]);
                    return;
                }
            }

            EnsureKey(origin);
        }

        public void AddPath(Path path)
        {
            EnsureKey(path.Origin);
            possiblePaths[path.Origin].Add(path);
        }

        public void SortPaths()
        {
            foreach (var paths in possiblePaths.Values)
            {
                SortPaths(paths);
            }
        }

        /// <summary>
        /// Sorts by the sign of the length difference: 12.5 against 12.0 gives 1, so the 12.0 path
        /// goes first. List.Sort is unstable, so ties may swap.
        /// </summary>
        private void SortPaths(List<Path> paths)
        {
            paths.Sort((p1, p2) => Math.Sign(p1.Length - p2.Length));
        }

        public void Clear()
        {
            possiblePaths.Clear();
        }

        /// <summary>
        /// Breadth-first search over signals, starting from the ends of station1's tracks and
        /// following non-shunting paths through non-free but active nodes. It succeeds once a
        /// destination track belongs to station2. Each step may trigger a lazy path search, and
        /// duplicates in the queue are skipped by the visited set.
        /// </summary>
        public bool AreStationsConnected(Station station1, Station station2)
        {
            var visitedSemaphores = new HashSet<Semaphore>();
            var toDo = new Queue<Semaphore>();
            station1.Tracks.Values
                .SelectMany(track => track.EndPoints)
                .OfType<Semaphore>()
                .ForEach(semaphore => toDo.Enqueue(semaphore));
            while (toDo.Count > 0)
            {
                var current = toDo.Dequeue();
                if (!visitedSemaphores.Add(current))
                {
                    continue;
                }

                foreach (var path in GetPossiblePaths(current, false, true, false))
                {
                    var destination = path.Destination;
                    if (destination is Track track && Equals(track.Station, station2))
                    {
                        return true;
                    }

                    if (destination.EndPoints[0] is Semaphore semaphore0)
                    {
                        toDo.Enqueue(semaphore0);
                    }

                    if (destination.EndPoints[1] is Semaphore semaphore1)
                    {
                        toDo.Enqueue(semaphore1);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Serializable snapshot of the preferred paths, each stored as a list of node names.
        /// </summary>
        [Serializable]
        public class SavedInterlocking
        {
            private readonly List<Path.SavedPath> defaultPaths;

            private SavedInterlocking()
            {
            }

            public SavedInterlocking(Interlocking interlocking)
            {
                defaultPaths = interlocking.defaultPaths.Select(path => new Path.SavedPath(path)).ToList();
            }

            /// <summary>
            /// Keeps only the paths that resolve and are still flagged default. The saved origins
            /// must already have candidate lists, because SavedPath.Load indexes PossiblePaths
            /// directly.
            /// </summary>
            public void Load(Interlocking interlocking)
            {
                defaultPaths.Select(path => path.Load())
                    .Where(Utils.ObjectUtils.NotNull)
                    .Where(path => path.IsDefault)
                    .ForEach(path => interlocking.defaultPaths.Add(path.Origin, path.Destination, path));
            }
        }
    }
}
