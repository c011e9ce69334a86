using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Utils;
using RailroadDirection = Game.Railroad.RailroadDirection;

namespace Game.Topology
{
    public class DistanceMatrix<T, U>
    {
        /// <summary>
        /// Travelling against the natural direction costs six times the track length, so reversing
        /// routes are chosen only when far shorter.
        /// </summary>
        private static readonly int REVERSE_LENGTH_FACTOR = 6;
        private static readonly int BIDIRECTIONAL_REVERSING_PENALTY = 1;
        
        /// <summary>
        /// if we don't have bidirectional signals we want locos to end at locking signal and not pass it. So front position
        /// needs to shove locos over there and punish that way (so the part where we reverse doesn't have to be completely optimal)
        /// </summary>
        private static readonly int UNIDIRECTIONAL_REVERSING_PENALTY = 4;

        public class RoutingResult
        {
            public readonly RailroadDirection InitialDirection;
            public readonly bool PushInitially;
            public readonly int Distance;
            public readonly List<T> Route;
            public readonly List<int> Distances;

            public RoutingResult(RailroadDirection initialDirection, bool pushInitially, int distance, List<T> route,
                List<int> distances)
            {
                PushInitially = pushInitially;
                Distance = distance;
                Route = route;
                InitialDirection = initialDirection;
                Distances = distances;
            }
        }
        
        private TopologyGraph<T,U> eastgoingTopologyGraph;
        private TopologyGraph<T,U> westgoingTopologyGraph;
        
        /// <summary>
        /// Caches results per origin and destination node pair, including null for unreachable
        /// pairs; ClearCache must be called after the graphs are rebuilt.
        /// </summary>
        private readonly TwoKeysDictionary<TopologyNode<T,U>, RoutingResult> twoKeysDictionary = new();

        public void ConstructWithoutReversing(TopologyGraph<T, U> origin)
        {
            Construct(origin, null, null);
        }

        public void ConstructWithReversing(TopologyGraph<T, U> origin)
        {
            Construct(origin, REVERSE_LENGTH_FACTOR, UNIDIRECTIONAL_REVERSING_PENALTY);
        }
        
        public void ConstructBidirectional(TopologyGraph<T, U> origin)
        {
            Construct(origin, null, BIDIRECTIONAL_REVERSING_PENALTY);
        }

        //building 2 graphs - one when we're going in direction direct along the nodes
        //another when we're going in the opposite direction of the nodes
        //this is so we can enforce penalty for reversing direction
        //reverse length factor means by how much we penalize going in opposite direction so the router won't go over hill and dales
        private void Construct(TopologyGraph<T, U> origin, int? reverseLengthFactor, float? reversingPenalty)
        {
            //nodes that start in A and end in B are original connections
            var originConnections = new HashSet<TopologyConnection<T, U>>();
            //this is a dictionary that should be read as follows:
            //columns: the direction you're heading to
            //rows: the original node
            //values: per direction the nodes that should match the original's neighbours given a direction of heading towards that node
            var directionalLayers = new Dictionary<RailroadDirection, Dictionary<TopologyNode<T, U>, TopologyNode<T, U>>>
            {
                [RailroadDirection.East] = new(),
                [RailroadDirection.West] = new(),
            };
            foreach (var node in origin.Nodes)
            {
                var eastNode = new TopologyNode<T, U>(node.Value);
                var westNode = new TopologyNode<T, U>(node.Value);
                directionalLayers[RailroadDirection.East][node] = eastNode;
                directionalLayers[RailroadDirection.West][node] = westNode;
                // A shared connection is added once per end, and the set removes the duplicate.
                node.Neighbours.Values.ForEach(connection => originConnections.Add(connection));
                if (reversingPenalty != null)
                {
                    // Links the two copies of a node so the train may change heading there at a
                    // cost of the penalty; e.g. bidirectional costs 1, unidirectional 4.
                    eastNode.AddConnection(westNode, RailroadDirection.East, RailroadDirection.East, reversingPenalty.Value);
                }
            }
            //iterating over all connections in origin so that we can have a mirrored graph
            foreach (var originConnection in originConnections)
            {
                var end1 = originConnection.Ends[0];
                var dir1 = originConnection.EndDirections[0];
                var end2 = originConnection.Ends[1];
                var dir2 = originConnection.EndDirections[1];
                // Called for both end orders so each direction of travel gets its own edge in the
                // layered graph.
                CreateConnections(directionalLayers, dir1, end1, dir2, end2, originConnection, reverseLengthFactor);
                CreateConnections(directionalLayers, dir2, end2, dir1, end1, originConnection, reverseLengthFactor);
            }
            eastgoingTopologyGraph = new TopologyGraph<T, U>(new HashSet<TopologyNode<T, U>>(directionalLayers[RailroadDirection.East].Values));
            westgoingTopologyGraph = new TopologyGraph<T, U>(new HashSet<TopologyNode<T, U>>(directionalLayers[RailroadDirection.West].Values));
        }

        /// <summary>
        /// Creates mirrored connections. This is not for creating same direction connections (though conceptually such exist)
        /// We connect opposite ends for pairs of directions
        /// </summary>
        private void CreateConnections(Dictionary<RailroadDirection, Dictionary<TopologyNode<T, U>, TopologyNode<T, U>>> directionalLayers, 
            RailroadDirection goinDirEnd1, TopologyNode<T, U> end1, RailroadDirection goinDirEnd2, TopologyNode<T, U> end2, 
            TopologyConnection<T, U> topologyConnection, int? reverseLengthFactor)
        {
            // Unlike AddConnection, this writes one side only, making the layered edges directed.
            var rev1 = directionalLayers[goinDirEnd1.Opposite()][end1];
            var rev2 = directionalLayers[goinDirEnd2][end2];

            rev1.Neighbours[rev2] = new TopologyConnection<T, U>(
                topologyConnection.PreciseLength, // no change costwise
                false, // not forcably reversed
                new[] { rev1, rev2 },
                new[] { goinDirEnd1, goinDirEnd2 },
                topologyConnection.Values
            );
            if (reverseLengthFactor != null)
            {
                // The backwards edge carries the multiplied length and is flagged reversed so
                // routes using it report pushing.
                rev2.Neighbours[rev1] = new TopologyConnection<T, U>(
                    topologyConnection.PreciseLength * reverseLengthFactor.Value, // we're going the way against
                    true, // forcibly reversed
                    new[] { rev1, rev2 },
                    new[] { goinDirEnd1, goinDirEnd2 },
                    topologyConnection.Values
                    );
            }
        }
        /// <summary>
        /// Find the closest route from origin to destination.
        /// </summary>
        public RoutingResult? FindRoute(T origin, T destination)
        {
            // With an empty network a placeholder route of distance 1 and no nodes is returned
            // instead of null.
            if (!eastgoingTopologyGraph.HasNodes() || !westgoingTopologyGraph.HasNodes())
                return new RoutingResult(RailroadDirection.East, false, 1, new List<T>(), new List<int>());
            // The train can start and end facing either way, so all four layer combinations are
            // tried and the shortest is kept.
            var routingResults = new List<RoutingResult?>
            {
                FindRoute(eastgoingTopologyGraph.NodesIdx[origin], eastgoingTopologyGraph.NodesIdx[destination]),
                FindRoute(eastgoingTopologyGraph.NodesIdx[origin], westgoingTopologyGraph.NodesIdx[destination]),
                FindRoute(westgoingTopologyGraph.NodesIdx[origin], eastgoingTopologyGraph.NodesIdx[destination]),
                FindRoute(westgoingTopologyGraph.NodesIdx[origin], westgoingTopologyGraph.NodesIdx[destination])
            };
            
            return ShortestRouting(routingResults);
        }

        private static RoutingResult? ShortestRouting(List<RoutingResult?> routingResults)
        {
            // With no route in any layer combination null is returned; Min would throw on an empty
            // sequence.
            if (routingResults.All(routing => routing == null))
                return null;
            var minDistance = routingResults.Where(ObjectUtils.NotNull).Min(routing => routing.Distance);
            // On ties the first candidate wins, which favours eastgoing layers by list order.
            return routingResults.First(routing => routing != null && routing.Distance == minDistance);
        }

        /// <param name="mandatoryStop">if null then we skip that and do normal route</param>
        public RoutingResult? FindRoute(T origin, T mandatoryStop, T destination) 
        {
            if (!eastgoingTopologyGraph.HasNodes() || !westgoingTopologyGraph.HasNodes())
                return new RoutingResult(RailroadDirection.East, false, 1, new List<T>(), new List<int>());
            // Comparing a generic value to null is false for value types, so this shortcut only
            // applies to reference types.
            if (mandatoryStop == null)
                return FindRoute(origin, destination);
            
            
            var graphs = new[] { eastgoingTopologyGraph, westgoingTopologyGraph };
            var routingResults = new List<RoutingResult?>();
            // Tries all eight heading combinations at origin, stop and destination; legs are
            // joined at the stop's layer node so heading is consistent.
            for (var originGraph = 0; originGraph < 2; originGraph++)
            {
                var o = graphs[originGraph].NodesIdx[origin];
                for (var mandatoryGraph = 0; mandatoryGraph < 2; mandatoryGraph++)
                {
                    var m = graphs[mandatoryGraph].NodesIdx[mandatoryStop];
                    for (var destinationGraph = 0; destinationGraph < 2; destinationGraph++)
                    {
                        var d = graphs[destinationGraph].NodesIdx[destination];
                        var leg1 = FindRoute(o, m);
                        var leg2 = FindRoute(m, d);
                        if (leg1 == null || leg2 == null) continue;
                        // Direction and push come from the first leg only; Distances keeps each
                        // leg's length separately.
                        var routingResult = new RoutingResult(leg1.InitialDirection, leg1.PushInitially, leg1.Distance + leg2.Distance, 
                            leg1.Route.Concat(leg2.Route).ToList(), new List<int> { leg1.Distance, leg2.Distance });
                        routingResults.Add(routingResult);
                    }
                }
            }
            return ShortestRouting(routingResults);
        }


        /// <summary>
        /// Order of nodes is important
        /// </summary>
        public RoutingResult? FindRoute(TopologyNode<T, U> origin, TopologyNode<T, U> destination)
        {
            // Cached results, including null for no route, are returned without searching again.
            if (twoKeysDictionary.Contains(origin, destination))
                return twoKeysDictionary.Get(origin, destination);

            var visited = new HashSet<TopologyNode<T, U>>();

            var queue = new PriorityQueue<TopologyNode<T, U>>();
            var backTrack = new Dictionary<TopologyNode<T, U>, TopologyNode<T, U>>();
            var bestDistance = new Dictionary<TopologyNode<T, U>, int>();

            // Dijkstra search with lazy deletion: a node may be queued several times and is only
            // final when dequeued.
            queue.Add(origin, 0);

            while (!queue.IsEmpty())
            {
                var distance = queue.PeekPriority();
                var visitedNode = queue.Dequeue();
                visited.Add(visitedNode);
                //once we've wound up back in destination and we've done so going over nodes visited before,
                //we calculate the reverse path using backtracking
                if (visitedNode == destination && backTrack.Count > 0)
                {
                    var route = new List<T>();
                    TopologyNode<T, U>? foundLastNodeOfRoute = null;
                    var backtracking = destination;
                    // Route holds every node after origin up to destination, so origin itself is
                    // never included.
                    while (backtracking != origin)
                    {
                        route.Add(backtracking.Value);
                        foundLastNodeOfRoute = backtracking;
                        backtracking = backTrack[backtracking];
                    }

                    route.Reverse();

                    //the route excludes origin, so the direction is taken from the direct edge between origin
                    //and the first node of the route
                    var connection = origin.Neighbours[foundLastNodeOfRoute!];
                    var routeDirection = connection.OutgoingDirection(origin);
                    var reversed = connection.Reversed;

                    var routingResult = new RoutingResult(routeDirection, reversed, distance, route, new List<int> { distance });
                    twoKeysDictionary.Add(origin, destination, routingResult);
                    return routingResult;
                }

                visitedNode.Neighbours
                    .Where(neighbour => !visited.Contains(neighbour.Key))
                    .ToList()
                    .ForEach(neighbour =>
                    {
                        var newDistance = neighbour.Value.Length + distance;
                        queue.Add(neighbour.Key, newDistance);
                        // The predecessor on the shortest distance found so far is recorded, so
                        // the returned path matches the distance.
                        if (!bestDistance.TryGetValue(neighbour.Key, out var best) || newDistance < best)
                        {
                            bestDistance[neighbour.Key] = newDistance;
                            backTrack[neighbour.Key] = visitedNode;
                        }
                    });
            }

            // Unreachable pairs are cached as null too.
            twoKeysDictionary.Add(origin, destination, null);
            return null;
        }

        public void ClearCache() => twoKeysDictionary.Clear();
    }
}
