/*
 * Turns pointer input over the build grid into messages to grid objects and carries out the
 * build-mode responses to board clicks. The primary and secondary click actions are subscribed
 * only while the component is enabled. A LateUpdate check runs every frame. Each of these fires a
 * point raycast limited to the grid layer and sends a named message to the collider hit. Left
 * clicks on tracks, tunnel portals and auto blocks raise connection speed in the game grid, right
 * clicks lower it, and train and station clicks open the detail panel.
 */
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Hud.Detail;
using UnityEngine;

namespace InputControl
{
    public class BuildInputController : AbstractController, IBoardInputController
    {
        public DetailPanel DetailPanel;
        public IInputController InputController;
        /// <summary>
        /// Gates every raycast path below: while false, clicks and hover send no messages. This is
        /// separate from the component's enabled state, which decides whether the click handlers
        /// are subscribed at all.
        /// </summary>
        public bool Enabled;
        /// <summary>
        /// Bit mask for the "BuildGrid" layer, computed once in Awake so each raycast tests only
        /// colliders on that layer.
        /// </summary>
        private int gridLayerMask;

        protected override void Awake()
        {
            base.Awake();
            InputController = Deps.InputController;
            gridLayerMask = LayerMask.GetMask("BuildGrid");
        }

        /// <summary>
        /// Paired with the removal in OnDisable so a disabled or destroyed component stops
        /// receiving click callbacks.
        /// </summary>
        private void OnEnable()
        {
            Deps.InputActions.GameControls.PrimaryAction.performed += OnPrimaryClick;
            Deps.InputActions.GameControls.SecondaryAction.performed += OnSecondaryClick;
        }

        private void OnDisable()
        {
            Deps.InputActions.GameControls.PrimaryAction.performed -= OnPrimaryClick;
            Deps.InputActions.GameControls.SecondaryAction.performed -= OnSecondaryClick;
        }

        /// <summary>
        /// Ignores the click when input is disabled, when the camera was panned this frame, or when
        /// the pointer is over UI. Otherwise the grid collider under the pointer receives
        /// MyOnMouseLeftClick, and DontRequireReceiver keeps objects without that method from
        /// raising an error.
        /// </summary>
        private void OnPrimaryClick(UnityEngine.InputSystem.InputAction.CallbackContext obj)
        {
            if (!Enabled || Deps.CameraController.CameraPannedThisFrame || InputController.IsMouseOverUI())
            {
                return;
            }
            var hit = RayCast();
            if (hit.collider == null)
            {
                return;
            }
            hit.collider.SendMessage("MyOnMouseLeftClick", null, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Same gating and raycast as the primary click, but sends MyOnMouseRightClick.
        /// </summary>
        private void OnSecondaryClick(UnityEngine.InputSystem.InputAction.CallbackContext obj)
        {
            if (!Enabled || Deps.CameraController.CameraPannedThisFrame || InputController.IsMouseOverUI())
            {
                return;
            }
            var hit = RayCast();
            if (hit.collider == null)
            {
                return;
            }
            hit.collider.SendMessage("MyOnMouseRightClick", null, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// A zero direction makes this a point query: it returns the grid-layer collider at the
        /// pointer's world position, or a hit whose collider is null when there is none.
        /// </summary>
        private RaycastHit2D RayCast()
        {
            return Physics2D.Raycast(InputController.GetInteractionPositionInWorldPoint(), Vector2.zero, float.PositiveInfinity, gridLayerMask);
        }

        /// <summary>
        /// Runs every frame after Update, sending MyOnMouseOver to the grid object under the
        /// pointer with the same gating as clicks, so hover messages stop while panning or over UI.
        /// </summary>
        private void LateUpdate()
        {
            if (!Enabled || Deps.CameraController.CameraPannedThisFrame || InputController.IsMouseOverUI())
            {
                return;
            }
            var hit = RayCast();
            if (hit.collider == null)
            {
                return;
            }
            hit.collider.SendMessage("MyOnMouseOver", null, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// The second ShowTrain argument is false only when the click came from a station panel
        /// TrainPopup; a null source passes true.
        /// </summary>
        public virtual void TrainLeftClicked(Game.Train.Train train, MonoBehaviour source = null)
        {
            if (DetailPanel != null)
            {
                DetailPanel.ShowTrain(train, !(source is Game.Hud.Detail.StationPanel.TrainPopup));
            }
        }

        /// <summary>
        /// Always upgrades and returns true, the opposite of EmptyInputController's false.
        /// </summary>
        public virtual bool TrackLeftClicked(BoardTrack boardTrack)
        {
            Deps.GameGrid.UpgradeConnectionSpeed(boardTrack.Track);
            return true;
        }

        public virtual void SemaphoreLeftClicked(BoardSemaphore boardSemaphore)
        {
        }

        /// <summary>
        /// The speed change is applied to the tunnel the portal belongs to, not to the portal
        /// itself.
        /// </summary>
        public virtual void TunnelPortalLeftClicked(BoardTunnelPortal boardTunnelPortal)
        {
            Deps.GameGrid.UpgradeConnectionSpeed(boardTunnelPortal.TunnelPortal.Tunnel);
        }

        public virtual void TunnelPortalRightClicked(BoardTunnelPortal boardTunnelPortal)
        {
            Deps.GameGrid.DowngradeConnectionSpeed(boardTunnelPortal.TunnelPortal.Tunnel);
        }

        public virtual void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit2D hit)
        {
            Deps.GameGrid.UpgradeConnectionSpeed(boardAutoBlock.AutoBlock);
        }

        public virtual void SemaphoreRightClicked(BoardSemaphore boardSemaphore)
        {
        }

        public virtual void TrainRightClicked(BoardTrain boardTrain)
        {
        }

        public virtual void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore)
        {
        }

        public virtual void TrackMiddleClicked(BoardTrack boardTrack)
        {
        }

        public virtual void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock)
        {
        }

        public virtual void TrainMiddleClicked(BoardTrain boardTrain)
        {
        }

        /// <summary>
        /// Hands the sink entry to listeners of the NodeClicked event instead of acting on it here.
        /// </summary>
        public virtual void SinkLeftClicked(BoardSinkEntry boardSinkEntry)
        {
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, boardSinkEntry.SinkEntry);
        }

        public virtual void NothingLeftClicked()
        {
        }

        public virtual void NothingRightClicked()
        {
        }

        /// <summary>
        /// Shows the station with the first flag true; the editor override passes false.
        /// </summary>
        public virtual void StationSignClicked(Game.Railroad.Station station)
        {
            if (DetailPanel != null)
            {
                DetailPanel.ShowStation(station, true, false);
            }
        }

        public void TrackAccessoryLeftClicked(Game.Railroad.TrackAccessory trackAccessory)
        {
        }

        public void TrackAccessoryRightClicked(Game.Railroad.TrackAccessory trackAccessory)
        {
        }

        /// <summary>
        /// Not virtual, unlike the left-click handlers, so subclasses cannot change how right
        /// clicks downgrade tracks and auto blocks.
        /// </summary>
        public void TrackRightClicked(BoardTrack boardTrack)
        {
            Deps.GameGrid.DowngradeConnectionSpeed(boardTrack.Track);
        }

        public void AutoBlockRightClicked(BoardAutoBlock boardAutoBlock)
        {
            Deps.GameGrid.DowngradeConnectionSpeed(boardAutoBlock.AutoBlock);
        }

        public void FreightPlatformEntryLeftClicked(BoardFreightPlatformEntry boardFreightPlatformEntry)
        {
        }

        public void FreightPlatformEntryRightClicked(BoardFreightPlatformEntry boardFreightPlatformEntry)
        {
        }

        public void CoachYardEntryLeftClicked(BoardCoachYardEntry boardCoachYardEntry)
        {
        }

        public void CoachYardEntryRightClicked(BoardCoachYardEntry boardCoachYardEntry)
        {
        }

        public void ClearSelection()
        {
        }
    }
}
