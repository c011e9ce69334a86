/*
 * Declares the camera contract the game talks to: panning, focusing on nodes, trains, stations or
 * bounds, train following, raycast mask selection and an optional render-texture camera.
 */
using Cinemachine;
using UnityEngine;
using Node = Game.Railroad.Node;

namespace Game
{
    public interface ICameraController
    {
        bool CameraPannedThisFrame { get; }
        BoardCamera BoardCamera { get; }
        Train.Train FollowedTrain { get; }
        CinemachineVirtualCamera GameCamera { get; }

        void DisablePanning();

        void EnablePanning();

        void ResetCamera();

        
        Bounds UpdateBounds();

        void FocusCameraToObject(Node obj, bool instant = false);

        void FocusCameraToObjects(System.Collections.Generic.IEnumerable<Node> objs, bool instant = false,
            bool changeZoom = false, bool slowMove = false);
        void FocusCameraToTrain(Train.Train train, bool instant = false, bool changeZoom = false, bool slowMove = false);
        /// <summary>
        /// The bool flags default to false and moveBackAfter defaults to -1, so callers pass only
        /// what they change.
        /// </summary>
        void FocusToBounds(Bounds bounds, bool instant = false, bool changeZoom = false, bool slowMove = false,
            float moveBackAfter = -1);
        void FocusToStation(Railroad.Station station, bool changeZoom = false, bool slowMove = false,
            float moveBackAfter = -1);

        void SetRaycastForGrid();
        void SetRaycastForPlaceable();
        /// <summary>
        /// Temporary mask calls come as a pair, set then reset, and are declared apart from
        /// SetRaycast and ResetRaycast.
        /// </summary>
        void SetTemporaryRaycast(LayerMask layerMask);
        void ResetTemporaryRaycast();
        void ResetRaycast();

        void FollowTrain(Train.Train train);
        void StopFollowing();
        
        void SetRaycast(LayerMask layerMask);
        
        /// <summary>
        /// Takes the target texture; DisableRenderTextureCamera takes no arguments.
        /// </summary>
        void EnableRenderTextureCamera(RenderTexture renderTexture);
        void DisableRenderTextureCamera();
    }
}
