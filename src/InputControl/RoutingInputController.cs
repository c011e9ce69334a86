/*
 * Turns clicks on board elements (tracks, semaphores, tunnel portals, auto blocks, trains, station
 * signs, accessories, platforms and yards) into game actions: buying, showing details, manual or
 * automatic routing, and freeing node allocations. Left-click handlers usually check in this
 * order: buying mode, then the secondary modifier key for details, then any pending selection
 * callback, and finally routing. Three pending-selection callbacks (semaphore, station,
 * connection) are shared state. Other code installs them through the SetSelecting methods, a
 * matching click consumes them, and replacing one calls the previous callback with null. Most
 * handlers play an FMOD one-shot at the clicked position and raise NodeClicked or
 * NodeRightClicked.
 */
using System;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using Game;
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.Detail;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using StationPanel = Game.Hud.Detail.StationPanel;

namespace InputControl
{
    /// <summary>
    /// Serves two roles: it takes pending-selection requests from other code, and it receives board
    /// clicks. Its collaborators are public fields assigned from outside.
    /// </summary>
    public class RoutingInputController : AbstractController, IRoutingInputController, IBoardInputController
    {
        public GameBoard GameBoard;
        public DetailPanel DetailPanel;
        public GameController GameController;
        public ManualRoutingController ManualRoutingController;
        public RoutingController RoutingController;
        public BuyController BuyController;
        public ScrollText ScrollTextPrefab;
        public TrainController TrainController;
        public AudioClip ImpossibleSound;
        public EventReference SoundSignalGreen;
        public EventReference SoundSignalRed;
        public EventReference AutoSignalSelected;
        public EventReference AutoSignalDestination;
        public EventReference AutoSignalDestinationPerpetual;
        public EventReference AutoSignalRed;
        public EventReference LockedClick;
        public EventReference StationSignClick;
        public EventReference OtherClick;
        public EventReference TrainClick;
        public EventReference SwitchClick;
        public EventReference QueueUpSound;
        public EventReference QueueDownSound;

        /// <summary>
        /// Floating texts shown when the safety check refuses to clear a manual signal.
        /// </summary>
        public CachedLocalizedString LsInvalid;
        public CachedLocalizedString LsWronglySetSwitch;
        public CachedLocalizedString LsOccupiedPath;

        /// <summary>
        /// A non-null callback means the next click of that kind goes to the callback instead of
        /// normal handling. Every call shown passes false as the bool argument.
        /// </summary>
        private Action<Node, bool> selectingSemaphore;
        private Action<Station, bool> selectingStation;
        private Action<Connection, bool> selectingConnection;
        /// <summary>
        /// When true, a clicked connection satisfies the pending callback only if RoutingController
        /// reports it as a possible destination.
        /// </summary>
        private bool selectionConnectionDestinationsOnly;

        /// <summary>
        /// True while at least one of the three callbacks is pending.
        /// </summary>
        public bool SelectionActive
        {
            get
            {
                return selectingSemaphore != null || selectingStation != null || selectingConnection != null;
            }
        }

        public void TrainLeftClicked(Train train, MonoBehaviour source = null)
        {
            // The second argument is false when the click comes from a train popup, missed-train
            // or visit entry in the station panel. It is true for any other source, including
            // null.
            DetailPanel.ShowTrain(train, !(source is StationPanel.TrainPopup || source is StationPanel.MissedTrain || source is StationPanel.TrainVisit));
            // Falls back to the world origin when the train has no board object.
            RuntimeManager.PlayOneShot(TrainClick, train.BoardTrain != null ? train.BoardTrain.transform.position : new Vector3());
        }

        /// <summary>
        /// Returns true when the click was handled by buying, the details display, a pending
        /// connection selection or route selection, and false otherwise.
        /// </summary>
        public bool TrackLeftClicked(BoardTrack boardTrack)
        {
            var track = boardTrack.Track;
            if (GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                BuyController.BuyNode(track);
                RuntimeManager.PlayOneShot(OtherClick, boardTrack.transform.position);
                return true;
            }
            if (IsSelectModifPressed())
            {
                DetailPanel.ShowTrack(track);
                RuntimeManager.PlayOneShot(OtherClick, boardTrack.transform.position);
                return true;
            }
            if (CheckSelectionConnection(track))
            {
                return true;
            }
            // Raised only after buying, the modifier and a pending connection callback have all
            // passed on the click, and before route selection.
            Deps.EventManager.TriggerEvent(Deps.EventManager.NodeClicked, track);
            if (RoutingController.NodeSelectedForRoute(track))
            {
                if (Deps.InputController.PerpetualKeyPressed())
                {
                    RuntimeManager.PlayOneShot(AutoSignalDestinationPerpetual, boardTrack.transform.position);
                }
                else
                {
                    RuntimeManager.PlayOneShot(AutoSignalDestination, boardTrack.transform.position);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Consumes the pending connection callback if this connection qualifies. For example, with
        /// destinationsOnly true and a connection that is not a possible destination, the callback
        /// stays pending and false is returned, so the caller goes on with normal handling.
        /// </summary>
        private bool CheckSelectionConnection(Connection connection)
        {
            var action = selectingConnection;
            if (action != null)
            {
                if (!selectionConnectionDestinationsOnly || RoutingController.IsPossibleDestination(connection))
                {
                    // Cleared before invoking so the callback can install a new connection
                    // selection without it being wiped. This also keeps a later
                    // SetSelectingConnection from calling this same callback again with null.
                    selectingConnection = null;

                    action.Invoke(connection, false);
                    RuntimeManager.PlayOneShot(AutoSignalDestination, connection.GetBoardNode().GetPosition());
                    return true;
                }
            }

            return false;
        }

        public void SemaphoreLeftClicked(BoardSemaphore boardSemaphore)
        {
            if (GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                return;
            }

            if (IsSelectModifPressed())
            {
                DetailPanel.ShowSemaphore(boardSemaphore.Semaphore);
                return;
            }

            var action = selectingSemaphore;
            if (action != null)
            {
                // Clears the callback and the semaphore highlights before invoking, for the same
                // reason as in CheckSelectionConnection.
                ClearSelectionSemaphore();
                RuntimeManager.PlayOneShot(AutoSignalDestination, boardSemaphore.GetPosition());
                action.Invoke(boardSemaphore.Semaphore, false);
            }
            else
            {
                // Captured before any allocation, so the NodeClicked event carries the state from
                // before the click.
                var state = boardSemaphore.Semaphore.AllocationState;
                if (boardSemaphore.Semaphore.Type == Semaphore.SemaphoreType.Manual)
                {
                    RoutingController.ClearSelection();

                    // The safety check runs only when the security option is on and the semaphore
                    // is free and acting. unsafeReason is the node that blocks the path. A
                    // non-free node shows the occupied-path text, and a free switch shows the
                    // wrongly-set-switch text. Either way the click is refused with a locked sound
                    // and a scale punch.
                    if (state == Node.State.Free && boardSemaphore.Semaphore.IsActing && Ctx.Deps.InterfaceController.ManualSignalSecurity && 
                       !ManualRoutingController.IsSafePathToNextSemaphore(boardSemaphore.Semaphore, out Node unsafeReason))
                    {
                        var pos = boardSemaphore.transform.position;
                        if (unsafeReason.AllocationState != Node.State.Free)
                        {
                            ScrollText.ShowText(ScrollTextPrefab, LsOccupiedPath, unsafeReason.GetBoardNode().GetPosition());
                        }
                        else if (unsafeReason is Switch)
                        {
                            ScrollText.ShowText(ScrollTextPrefab, LsWronglySetSwitch, unsafeReason.GetBoardNode().GetPosition());
                        }

                        RuntimeManager.PlayOneShot(LockedClick, pos);
                        boardSemaphore.PunchScale();
                        return;
                    }

                    // Reached when the check is off, does not apply, or passes.
                    ManualRoutingController.AllocateSemaphore(boardSemaphore.Semaphore);
                    RuntimeManager.PlayOneShot(SoundSignalGreen, boardSemaphore.transform.position);
                }
                else
                {
                    // Auto semaphore: Occupied does nothing here but still raises the event,
                    // Shunting throws, and every other state starts route selection from this
                    // semaphore.
                    switch (boardSemaphore.Semaphore.AllocationState)
                    {
                        case Node.State.Occupied:
                            break;
                        case Node.State.Shunting:
                            throw new NotImplementedException("Unsupported - semaphore in Shunting state");
                        default:
                            RoutingController.NodeSelectedForRoute(boardSemaphore.Semaphore);
                            RuntimeManager.PlayOneShot(AutoSignalSelected, boardSemaphore.transform.position);
                            break;
                    }
                }
                // Not raised when the click went to buying, the modifier, a pending callback or a
                // refused manual signal.
                Deps.EventManager.TriggerEvent(Deps.EventManager.NodeClicked, boardSemaphore.Semaphore, state);
            }
        }

        private bool IsSelectModifPressed()
        {
            return Deps.InputController.SecondaryModifKeyPressed();
        }

        /// <summary>
        /// Clears the routing selection first, even in buying mode. Buying expects exactly one
        /// Tunnel among the portal's connections, because Single throws otherwise. The modifier
        /// path returns without the NodeClicked event.
        /// </summary>
        public void TunnelPortalLeftClicked(BoardTunnelPortal boardTunnelPortal)
        {
            RoutingController.ClearSelection();
            if (GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                BuyController.BuyNode(boardTunnelPortal.TunnelPortal.Connections.OfType<Tunnel>().Single());
            }
            else if (IsSelectModifPressed())
            {
                DetailPanel.ShowTunnel(boardTunnelPortal.TunnelPortal.Tunnel);
                return;
            }

            Deps.EventManager.TriggerEvent(Deps.EventManager.NodeClicked, boardTunnelPortal.TunnelPortal);
        }

        public void TunnelPortalRightClicked(BoardTunnelPortal boardTunnelPortal)
        {
            // Every portal of the tunnel and the tunnel itself are cleared. Nodes holding trains
            // or already free are skipped; a portal without a tunnel has nothing to clear.
            if (boardTunnelPortal.TunnelPortal.Tunnel == null)
            {
                return;
            }
            boardTunnelPortal.TunnelPortal.Tunnel.TunnelPortals.ForEach(portal =>
            {
                ClearNode(portal);
            });
            ClearNode(boardTunnelPortal.TunnelPortal.Tunnel);
        }

        /// <summary>
        /// hit identifies the clicked auto-block track, which is used only when route selection
        /// does not take the click.
        /// </summary>
        public void AutoBlockLeftClicked(BoardAutoBlock boardAutoBlock, RaycastHit2D hit)
        {
            var autoBlock = boardAutoBlock.AutoBlock;
            if (GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                BuyController.BuyNode(autoBlock);
                RuntimeManager.PlayOneShot(OtherClick, boardAutoBlock.transform.position);
            }
            else
            {
                if (CheckSelectionConnection(autoBlock))
                {
                    return;
                }

                if (RoutingController.NodeSelectedForRoute(autoBlock))
                {
                    RuntimeManager.PlayOneShot(AutoSignalDestination, boardAutoBlock.transform.position);
                }
                else
                {
                    // GetComponentInParent searches the collider's object and then its parents.
                    var trackAux = hit.collider.GetComponentInParent<AutoBlockTrack>();
                    if (trackAux != null)
                    {
                        var train = boardAutoBlock.AutoBlock.GetTrainInTrack(trackAux);
                        if (train != null)
                        {
                            RuntimeManager.PlayOneShot(OtherClick, boardAutoBlock.transform.position);
                            // Returns early, so no NodeClicked event is raised when a train is
                            // shown.
                            DetailPanel.ShowTrain(train, true);
                            return;
                        }
                    }
                }
            }

            // Reached in buying mode, and when neither route selection nor a train on the clicked
            // track handled the click.
            Deps.EventManager.TriggerEvent(Deps.EventManager.NodeClicked, autoBlock);
        }

        public void SemaphoreRightClicked(BoardSemaphore boardSemaphore)
        {
            if (GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                return;
            }

            if (IsSelectModifPressed())
            {
                DetailPanel.ShowSemaphore(boardSemaphore.Semaphore);
                return;
            }

            // A non-acting semaphore is made acting again and its allocation is freed if it holds
            // no trains. It then returns without sound or event.
            if (!boardSemaphore.Semaphore.IsActing)
            {
                boardSemaphore.Semaphore.IsActing = true;
                ClearNode(boardSemaphore.Semaphore);
                boardSemaphore.Refresh();
                return;
            }
            else if (boardSemaphore.Semaphore.Type == Semaphore.SemaphoreType.Manual)
            {
                RoutingController.ClearSelection();
                ManualRoutingController.DeallocateSemaphore(boardSemaphore.Semaphore);
                RuntimeManager.PlayOneShot(SoundSignalRed, boardSemaphore.transform.position);
            }
            else
            {
                if (boardSemaphore.Semaphore.AllocationState == Node.State.Allocated)
                {
                    // The string identifies this caller to the routing controller.
                    RoutingController.DeletePathFromSemaphore(boardSemaphore.Semaphore, $"{nameof(RoutingInputController)}.SemaphoreRightClick");
                           
                    RuntimeManager.PlayOneShot(AutoSignalRed, boardSemaphore.transform.position);
                }
                else if (boardSemaphore.Semaphore.AutoRouteQueue.Count > 0)
                {
                    boardSemaphore.Semaphore.RemoveFromAutoRouteQueue(0);
                    RuntimeManager.PlayOneShot(QueueDownSound, boardSemaphore.transform.position);
                }
                else
                {
                    RuntimeManager.PlayOneShot(AutoSignalRed, boardSemaphore.transform.position);
                }
            }

            Deps.EventManager.TriggerEvent(Deps.EventManager.NodeRightClicked, boardSemaphore.Semaphore);
        }

        public void TrainRightClicked(BoardTrain boardTrain)
        {
            if (GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                return;
            }
            else
            {
                var train = boardTrain.Train;
                // Flips the reverse flag that applies to the current mode: StopAndReverse while
                // shunting, ReverseOnceStopped otherwise. For example, ReverseOnceStopped false
                // outside shunting gives ToggleReverse(true).
                train.ToggleReverse(!(train.OperationMode == OperationMode.Shunting ? train.StopAndReverse : train.ReverseOnceStopped));
            }

        }

        // ReSharper disable once UnusedParameter.Global
        public void SemaphoreMiddleClicked(BoardSemaphore boardSemaphore)
        {
        }

        public void TrackMiddleClicked(BoardTrack boardTrack)
        {
            // Debug builds only; spawns a test train on the clicked track.
            if (Debug.isDebugBuild)
            {
                TrainController.SpawnDebugTrain(boardTrack.Track);
            }
        }

        public void AutoBlockMiddleClicked(BoardAutoBlock boardAutoBlock)
        {

        }

        public void TrainMiddleClicked(BoardTrain boardTrain)
        {
            if (Debug.isDebugBuild)
            {
                boardTrain.Train.ReverseDebug();
            }
        }

        public void SinkLeftClicked(BoardSinkEntry boardSinkEntry)
        {
            var sinkEntry = boardSinkEntry.SinkEntry;
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, sinkEntry);
        }

        public void NothingLeftClicked()
        {
        }

        public void NothingRightClicked()
        {
        }

        public void StationSignClicked(Station station)
        {
            // The callback is read before clearing, and the sound plays whatever happens next.
            var action = selectingStation;
            RuntimeManager.PlayOneShot(StationSignClick, station.StationSign != null ? station.StationSign.transform.position : new Vector3());
            if (action != null)
            {
                // Clears the callback and the sign highlights before invoking, so the callback may
                // install a new station selection.
                ClearSelectingStation();

                action.Invoke(station, false);
            }
            else
            {
                // Without a pending callback the click opens the station details and raises
                // StationClicked.
                Ctx.Deps.GameControllers.DetailPanel.ShowStation(station, true);
                Deps.EventManager.TriggerEvent(Deps.EventManager.StationClicked, station);
            }
        }

        public void TrackAccessoryLeftClicked(TrackAccessory trackAccessory)
        {
            if (GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                return;
            }
            RoutingController.ClearSelection();
            DetailPanel.ShowTrackAccessory(trackAccessory);

            // Falls back to the world origin when the accessory has no board node.
            RuntimeManager.PlayOneShot(OtherClick, trackAccessory.GetBoardNode() != null ? trackAccessory.GetBoardNode().transform.position : new Vector3());
        }

        public void TrackAccessoryRightClicked(TrackAccessory trackAccessory)
        {
            // Here the modifier shows details instead of freeing the accessory.
            if (IsSelectModifPressed())
            {
                RoutingController.ClearSelection();
                DetailPanel.ShowTrackAccessory(trackAccessory);
                return;
            }

            ClearNode(trackAccessory);
        }

        public void TrackRightClicked(BoardTrack boardTrack)
        {
            ClearNode(boardTrack.Track);
        }

        /// <summary>
        /// A node can be freed only if it holds no trains and is not already free. For example, an
        /// allocated empty node returns true, while an occupied node with a train returns false.
        /// </summary>
        public bool CanClearNode(Node node)
        {
            return node.Trains.Count == 0 && node.AllocationState != Node.State.Free;
        }

        public void ClearNode(Node node)
        {
            if (!CanClearNode(node))
            {
                return;
            }

            // Only the state is reset; nothing else happens to the node.
            node.AllocationState = Node.State.Free;
        }

        public void AutoBlockRightClicked(BoardAutoBlock boardAutoBlock)
        {
            ClearNode(boardAutoBlock.AutoBlock);
        }

        public void FreightPlatformEntryLeftClicked(BoardFreightPlatformEntry boardFreightPlatformEntry)
        {
            DetailPanel.ShowFreightPlatform(boardFreightPlatformEntry.FreightPlatformEntry.FreightPlatform);
        }

        public void FreightPlatformEntryRightClicked(BoardFreightPlatformEntry boardFreightPlatformEntry)
        {
            DetailPanel.ShowFreightPlatform(boardFreightPlatformEntry.FreightPlatformEntry.FreightPlatform);
        }

        public void CoachYardEntryLeftClicked(BoardCoachYardEntry boardCoachYardEntry)
        {
            var coachYardEntry = boardCoachYardEntry.CoachYardEntry;
            RuntimeManager.PlayOneShot(OtherClick, boardCoachYardEntry.transform.position);

            // Only when the entry is highlighted as a route destination or through point does the
            // click feed the pending connection callback or route selection. Otherwise it opens
            // the yard details.
            if (boardCoachYardEntry.State == VisualState.HighlightedForRouteDestination ||
                boardCoachYardEntry.State == VisualState.HighlightedForRouteThrough)
            {
                if (CheckSelectionConnection(coachYardEntry.CoachYard))
                {
                    return;
                }
                RoutingController.NodeSelectedForRoute(coachYardEntry.CoachYard);
            }
            else
            {
                DetailPanel.ShowCoachYard(boardCoachYardEntry.CoachYardEntry.CoachYard);
            }

            Deps.EventManager.TriggerEvent(Deps.EventManager.NodeClicked, coachYardEntry);
        }

        public void CoachYardEntryRightClicked(BoardCoachYardEntry boardCoachYardEntry)
        {
            DetailPanel.ShowCoachYard(boardCoachYardEntry.CoachYardEntry.CoachYard);
        }

        /// <summary>
        /// Cancels only the connection callback, which receives null, before clearing the routing
        /// selection. Pending semaphore and station callbacks stay installed.
        /// </summary>
        public void ClearSelection()
        {
            if (selectingConnection != null)
            {
                SetSelectingConnection(null);
            }
            RoutingController.ClearSelection(true);
        }

        /// <summary>
        /// A null action removes semaphore highlights. A non-null action highlights auto semaphores
        /// unless highlight is false. The previous callback is called with null after the new one
        /// is stored, as a cancellation notice.
        /// </summary>
        public void SetSelectingSemaphore(Action<Node, bool> action, bool highlight = true)
        {
            if (action == null)
            {
                GameBoard.ClearHighlightSemaphores();
            } 
            else if (highlight)
            {
                GameBoard.HighlightSemaphores(Semaphore.SemaphoreType.Auto);
            }
            var lastAction = selectingSemaphore;
            selectingSemaphore = action;
            lastAction?.Invoke(null, false);
        }

        public void SetSelectingStation(Action<Station, bool> action, bool highlight = true)
        {
            if (action == null)
            {
                GameBoard.ClearHighlightStationSigns();
            } 
            else if (highlight)
            {
                GameBoard.HighlightStationSigns();
            }
            var lastAction = selectingStation;
            selectingStation = action;
            lastAction?.Invoke(null, false);
        }

        /// <summary>
        /// Unlike the other two setters, this one changes no highlights. The destinationsOnly flag
        /// is replaced together with the callback.
        /// </summary>
        public void SetSelectingConnection(Action<Connection, bool> action, bool destinationsOnly = true)
        {
            var lastAction = selectingConnection;
            selectingConnection = action;
            selectionConnectionDestinationsOnly = destinationsOnly;
            lastAction?.Invoke(null, false);
        }

        /// <summary>
        /// Drops the callback without calling it, unlike the public setter.
        /// </summary>
        private void ClearSelectingStation()
        {
            selectingStation = null;
            GameBoard.ClearHighlightStationSigns();
        }

        private void ClearSelectionSemaphore()
        {
            selectingSemaphore = null;
            GameBoard.ClearHighlightSemaphores();
        }
    }
}
