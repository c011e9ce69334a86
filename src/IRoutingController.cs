/*
 * Drives route selection. A semaphore or connection is selected as the origin, possible
 * destinations are collected and can be cycled, and candidate paths are highlighted or removed.
 * CreatePath then builds a Path from a semaphore to a connection, with flags for shunting and
 * perpetual paths. A train can also be selected for spawning.
 */
using System.Collections.Generic;
using Game.Railroad;
using Game.Train;

namespace Game
{
    public interface IRoutingController
    {
        Semaphore SelectedSemaphore { get; }
        Train.Train TrainSelectedToSpawn { get; }
        bool QueuingAllowed { get; }
        bool IsConnectionPreselected { get; }
        void TrainSelectedForSpawn(Train.Train train);
        /// <summary>
        /// There are two NodeSelectedForRoute overloads: the Semaphore one returns nothing, and the
        /// Connection one returns a bool.
        /// </summary>
        void NodeSelectedForRoute(Semaphore newSelectedSemaphore);
        void ConnectionPreselectedForRoute(Connection connection);
        bool NodeSelectedForRoute(Connection connection);

        Path CreatePath(
            Semaphore semaphore, 
            Connection connection, 
            bool shunting,
            bool perpetual = false
        );

        void RemoveCandidatePathHighlight(
            global::Game.Railroad.Path highlightedPath, 
            bool previewPath
        );
        void HighlightCandidatePath(
            global::Game.Railroad.Path pathToHighlight, 
            bool previewPath
        );
        /// <summary>
        /// Both parameters have defaults, so ClearSelection() with no arguments is valid.
        /// </summary>
        void ClearSelection(bool notify = false, Path previewPath = null);
        void Clear();
        void AddPossibleDestinations(Semaphore semaphore, bool allowNonFreeNodes = false);
        void AddPossibleDestinations(Station station, bool allowNonFreeNodes = false);
        void DeletePathFromSemaphore(Semaphore semaphore, string actionSource);
        void CyclePossiblePaths(int input);
        List<Node> GetPossibleDestinations();
        bool IsPossibleDestination(Connection connection);
    }
}
