/*
 * Declares board operations that edit and query the railroad layout. These cover splitting tracks
 * at a point, creating and removing tunnels, semaphores and track accessories, and routing between
 * stations over the station topology. It also has symbol checks for grid cells that indicate
 * stations or platform numbers.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public interface IGameBoard
    {
        Topology.TopologyGraph<Station, AutoBlock> StationsTopology { get; }
        IDictionary<Game.Railroad.Connection, ISet<AutoBlock>> ReachableAutoBlocks { get; }
        Transform Transform { get; }
        /// <summary>
        /// Returns a Node and hands the two resulting Tracks back through out parameters. The
        /// caller supplies createAction as a factory from a Vector2 to a Point.
        /// </summary>
        Node SplitTrack(Vector2 point, BoardTrack boardTrack, Func<Vector2, Point> createAction, out Track track1, out Track track2);
        
        /// <summary>
        /// Both routing methods take an origin, a mandatory stop and a destination. Both return a
        /// DistanceMatrix RoutingResult over the same Station and AutoBlock types as
        /// StationsTopology.
        /// </summary>
        Topology.DistanceMatrix<Station, AutoBlock>.RoutingResult DetermineNoShuntingRouting(
            Station originStation, 
            Station mandatoryStop, 
            Station destinationStation
        );
        Topology.DistanceMatrix<Station, AutoBlock>.RoutingResult DetermineBidirectionalRouting(
            Station originStation, 
            Station mandatoryStop, 
            Station destinationStation
        );
        void CreatePathDecoration(Semaphore start, IEnumerable<Node> nodes);
        SpriteRenderer[] GetSpriteRenderers();
        void ActivateAll();
        
        Tunnel CreateTunnel(int tunnelId, List<Vector2> bendPoints);
        
        void RemoveTunnel(Tunnel tunnel);
        void RemoveTunnelPortal(global::Game.Railroad.TunnelPortal tunnelPortal);
        Semaphore CreateSemaphore(Vector2 getPoint, Semaphore.SemaphoreType newType, Build.GridDirection facing);
        Semaphore SplitTrackWithSemaphore(Vector2 getPoint, BoardTrack boardTrackAt, Semaphore.SemaphoreType newType);

        bool RemoveSemaphore(BoardSemaphore bs);

        TrackAccessoryContainer CreateTrackAccessoryContainer(Vector2 point);
        TrackAccessoryContainer GetTrackAccessoryContainer(AutoBlock autoBlock);
        void RemoveTrackAccessoryContainer(TrackAccessoryContainer container);
        TrackAccessory CreateTrackAccessory(TrackAccessoryContainer container, TrackAccessory.AccessoryType accessoryType);
        /// <summary>
        /// This overload takes a Node and a point instead of an existing TrackAccessoryContainer.
        /// </summary>
        TrackAccessory CreateTrackAccessory(Node container, Vector2 point, TrackAccessory.AccessoryType accessoryType);
        void RemoveTrackAccessory(TrackAccessory boardTrackAccessory);

        bool IsStationIndication(char gridCellSymbol);
        bool IsPlatformNumberIndication(char eastSymbol);
    }
}
