/*
 * A route from a signal to a destination connection, stored as the alternating list of nodes and
 * measured for sorting. CanUseForRouting checks the route against current node states, with a
 * separate rule for shunting onto an occupied track. SavedPath saves a route as node names and
 * resolves it back to the interlocking's existing Path object.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Random = System.Random;

namespace Game.Railroad
{
    public class Path
    {
        public readonly Semaphore Origin;
        public readonly Connection Destination;
        public readonly Semaphore NextSemaphore;
        public readonly IReadOnlyList<Node> Route;
        public readonly float Length;
        public bool IsDefault;

        public Path(Semaphore origin, Connection destination, List<Node> route, Semaphore nextSemaphore)
        {
            this.Origin = origin;
            this.Destination = destination;
            // Route keeps the list passed in, not a copy.
            this.Route = route;
            this.NextSemaphore = nextSemaphore;

            // Length is the sum of the connection lengths plus 1 for each interior switch taken at
            // an angle other than 180. For example, connections of 10 and 5 through a diverging
            // switch give 16.
            var length = Route.OfType<Connection>().Sum((Connection track) => track.Length);
            length += Route.Select((node, i) =>
            {
                if (i == 0)
                {
                    return 0;
                }

                if (i >= Route.Count - 1)
                {
                    return 0;
                }

                if (node is Switch s)
                {
                    if (s.Angle(Route[i - 1] as Connection, Route[i + 1] as Connection) != 180)
                    {
                        return 1;
                    }

                    return 0;
                }

                return 0;
            }).Sum();
            Length = length;
        }

        /// <summary>
        /// Every node except the last must still be in the repository and enterable from its
        /// predecessor; the first is checked from null. Normally the last node must be enterable
        /// too. For shunting, the destination must instead be a Track that is Occupied or Shunting
        /// with all its trains stopped, which holds trivially when it has none.
        /// </summary>
        public bool CanUseForRouting(bool shunting, bool allowNonFreeNodes, bool allowInactiveNodes)
        {
            for (int i = 0; i < Route.Count - 1; i++)
            {
                var from = i == 0 ? null : Route[i - 1];
                var node = Route[i];
                if (!Ctx.Deps.NodeRepository.Contains(node))
                {
                    return false;
                }

                if (!node.CanEnter(from, allowNonFreeNodes, allowInactiveNodes))
                {
                    return false;
                }
            }

            if (!Ctx.Deps.NodeRepository.Contains(Route.Last()))
            {
                return false;
            }

            if (!shunting)
            {
                return Route.Last().CanEnter(Route[Route.Count - 2], allowNonFreeNodes, allowInactiveNodes);
            }

            if (!(Destination is Track))
            {
                return false;
            }

            var track = (Track)Destination;
            var state = track.AllocationState;
            if (state == Node.State.Free || state == Node.State.Allocated)
            {
                return false;
            }

            return track.Trains.All(train => train.CurrentSpeed == 0 && train.TargetSpeed == 0);
        }

        /// <summary>
        /// Two paths are equal when their origin, destination and node sequence all match.
        /// </summary>
        private bool Equals(Path other)
        {
            return Equals(Origin, other.Origin) && Equals(Destination, other.Destination) && Route.SequenceEqual(
                other.Route);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Path)obj);
        }

        /// <summary>
        /// Hashes only the origin and destination, which equal paths always share.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = (Origin != null ? Origin.GetHashCode() : 0);
                return hash * 397 ^ (Destination != null ? Destination.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return $"Path {Length}";
        }
        
        [System.Serializable]
        public class SavedPath
        {
            private readonly IReadOnlyList<SavedNodeReference> route;
            private bool isDefault;

            private SavedPath()
            {
            }

            public SavedPath(Path path)
            {
                route = path.Route.Select(node => new SavedNodeNameReference(node)).ToList();
                isDefault = path.IsDefault;
            }

            /// <summary>
            /// Returns null if any node no longer resolves, or if no candidate from that origin has
            /// the same destination and route. Otherwise it returns the existing candidate with the
            /// saved default flag, so the interlocking's own object is changed.
            /// </summary>
            public Path Load()
            {
                var loadedRoute = route.Select(node => node.GetNode()).ToList();
                if (!loadedRoute.All(Utils.ObjectUtils.NotNull))
                {
                    return null;
                }

                var origin = loadedRoute.First();
                var destination = loadedRoute.Last();
                var result =
                    Ctx.Deps.GameControllers.Interlocking.PossiblePaths[origin].FirstOrDefault(path =>
                        path.Destination == destination && path.Route.SequenceEqual(loadedRoute));
                if (result == null)
                {
                    return null;
                }

                result.IsDefault = isDefault;
                return result;
            }
        }
    }
}
