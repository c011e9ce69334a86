/*
 * Turns pointer and key input into board actions. Each click does a point raycast at the pointer.
 * The first board component found on the hit collider or its parents picks which callback of the
 * active IBoardInputController runs. Clicks that match nothing fall through to "nothing clicked"
 * handling and an empty-action event. Update reads the modifier keys once per frame, and the click
 * handlers use those cached values, so holding the precision modifier narrows what a click can
 * hit. OnEnable attaches the input callbacks and OnDisable removes the same set; Escape, UI scale
 * reset, language switching and an external page link are also handled here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Hud;
using static Game.Hud.Modals.Options;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.InputSystem;
using Game.Train;
using UnityEngine.Localization;
using Utils;
using MouseButton = UnityEngine.UIElements.MouseButton;

namespace InputControl
{
    public class InputController : AbstractController, IInputController
    {
        public const float DiamondsOverRadius = 150f;

        public BoardCamera BoardCamera;
        /// <summary>
        /// Receives every board click callback. Awake falls back to the EmptyInputController on
        /// this GameObject only when no controller has been set before it runs.
        /// </summary>
        private IBoardInputController activeController;
        private LayerMask activeBoardLayerMask;
        private LayerMask precisionLayerMask;
        private LayerMask uiLayer;
        /// <summary>
        /// Shared by all three click handlers; each one overwrites it with a fresh raycast before
        /// reading it.
        /// </summary>
        private RaycastHit2D hit;

        private InputActions inputActions;
        /// <summary>
        /// These three flags are refreshed in Update, so click callbacks see the key state as of
        /// the last frame rather than querying the keys themselves.
        /// </summary>
        private bool precisionKeyPressed;
        private bool perpetualKeyPressed;
        private bool secondaryModifKeyPressed;

        /// <summary>
        /// While the precision modifier is held, only the Tracks and Signals layers can be hit, so
        /// colliders on the other board layers cannot catch the click ahead of them.
        /// </summary>
        private LayerMask ActingLayerMask => precisionKeyPressed ? precisionLayerMask : activeBoardLayerMask;

        protected override void Awake()
        {
            base.Awake();
            // Deps must already be populated when Awake runs, because the input action maps are
            // taken from it and used from OnEnable onward.
            inputActions = Deps.InputActions;
            BoardCamera = BoardCamera.FindObjectOfType<BoardCamera>();
            if (activeController == null)
            {
                SetActiveController(GetComponent<EmptyInputController>());
            }
        }

        private void OnEnable()
        {
            // Each name here is a different layer with its own bit, so XOR-ing the single-layer
            // masks gives their union.
            activeBoardLayerMask = LayerMask.GetMask("ActiveBoardElement") ^
                                   LayerMask.GetMask("Sensors") ^
                                   LayerMask.GetMask("Tracks") ^
                                   LayerMask.GetMask("TunnelPortals") ^
                                   LayerMask.GetMask("Signals") ^
                                   LayerMask.GetMask("Sinks");
            precisionLayerMask = LayerMask.GetMask("Tracks") ^ LayerMask.GetMask("Signals");
            // This is a layer index, not a mask; IsMouseOverUI compares it directly with each hit
            // GameObject's layer.
            uiLayer = LayerMask.NameToLayer("UI");
            // Every handler attached here is detached in OnDisable, so a disabled controller stops
            // reacting to input.
            inputActions.GameControls.PrimaryAction.performed += OnPrimaryClick;
            inputActions.GameControls.SecondaryAction.performed += OnSecondaryClick;
            inputActions.GameControls.MiddleAction.performed += OnMiddleClick;
            inputActions.UiControls.ClosePanel.performed += OnClosePanel;
            inputActions.UiControls.ResetUIScale.performed += OnResetUIScale;
            inputActions.UiControls.OpenSteamPage.performed += OnOpenSteamPagePressed;
            inputActions.UiControls.SwitchLanguage.performed += OnSwitchLanguagePressed;
        }

        private void OnDisable()
        {
            inputActions.GameControls.PrimaryAction.performed -= OnPrimaryClick;
            inputActions.GameControls.SecondaryAction.performed -= OnSecondaryClick;
            inputActions.GameControls.MiddleAction.performed -= OnMiddleClick;
            inputActions.UiControls.ClosePanel.performed -= OnClosePanel;
            inputActions.UiControls.ResetUIScale.performed -= OnResetUIScale;
            inputActions.UiControls.OpenSteamPage.performed -= OnOpenSteamPagePressed;
            inputActions.UiControls.SwitchLanguage.performed -= OnSwitchLanguagePressed;
        }

        private void Update()
        {
            precisionKeyPressed = inputActions.Modifiers.PrecisionToolModifier.IsPressed();
            perpetualKeyPressed = inputActions.Modifiers.PerpetualRouteModifier.IsPressed();
            secondaryModifKeyPressed = inputActions.Modifiers.ActionModifier.IsPressed();
            // The camera controller raycasts with the same narrowed mask while the key is held and
            // is restored on the first frame after release.
            if (precisionKeyPressed)
            {
                Deps.CameraController.SetTemporaryRaycast(precisionLayerMask);
            }
            else
            {
                Deps.CameraController.ResetTemporaryRaycast();
            }
        }

        public void DisableControls(bool keepUiControls = false)
        {
            // Turns off the game, UI event, time, camera, build and modifier maps. Once Modifiers
            // is disabled, the cached flags in Update read as released.
            inputActions.GameControls.Disable();
            inputActions.UIEvents.Disable();
            inputActions.TimeControls.Disable();
            inputActions.CameraControls.Disable();
            if (!keepUiControls)
            {
                inputActions.UiControls.Enable();
            }
            inputActions.BuildControls.Disable();
            inputActions.Modifiers.Disable();
        }

        /// <summary>
        /// Re-enables the same maps that DisableControls turns off; UiControls is left as it is.
        /// </summary>
        public void EnableControls()
        {
            inputActions.GameControls.Enable();
            inputActions.UIEvents.Enable();
            inputActions.TimeControls.Enable();
            inputActions.CameraControls.Enable();
            inputActions.BuildControls.Enable();
            inputActions.Modifiers.Enable();
        }

        private void OnResetUIScale(InputAction.CallbackContext callbackContext)
        {
            // Goes back to the safe default scale from UiScalingUtils rather than any saved value.
            ApplyUIScale(UiScalingUtils.GetUiScaleSafeDefault());
        }

        private void OnPrimaryClick(InputAction.CallbackContext callbackContext)
        {
            // A press that ended a camera pan, or that landed on visible UI, must not also act on
            // the board underneath.
            if (Deps.CameraController.CameraPannedThisFrame || IsMouseOverUI())
            {
                return;
            }
            if (BoardCamera.PinchToZoomDetected) return;
            // A zero direction makes this a point query: it returns a collider under the pointer
            // on the acting mask, or a hit with a null collider.
            hit = Physics2D.Raycast(GetInteractionPositionInWorldPoint(), Vector2.zero, Mathf.Infinity, ActingLayerMask);
            if (hit.collider != null)
            {
                // The checks run in a fixed priority order. A train is tested first, so a train
                // drawn over a track receives the click instead of the track.
                var boardTrainFound = hit.collider.GetComponentInParent<BoardTrain>();
                if (boardTrainFound != null)
                {
                    GetActiveController().TrainLeftClicked(boardTrainFound.Train, this);
                    return;
                }

                var boardSemaphore = hit.collider.GetComponentInParent<BoardSemaphore>();
                if (boardSemaphore != null)
                {
                    LogClick(MouseButton.LeftMouse, boardSemaphore.Semaphore);
                    GetActiveController().SemaphoreLeftClicked(boardSemaphore);
                    return;
                }

                var boardTrackAccessory = hit.collider.GetComponentInParent<BoardTrackAccessory>();
                if (boardTrackAccessory != null)
                {
                    LogClick(MouseButton.LeftMouse, boardTrackAccessory.TrackAccessory);
                    GetActiveController().TrackAccessoryLeftClicked(boardTrackAccessory.TrackAccessory);
                    // The copy happens after the controller has handled the click, and only with
                    // the action modifier held; see CopyBoardPointIfNeeded.
                    CopyBoardPointIfNeeded(boardTrackAccessory);
                    return;
                }

                var boardAutoBlock = hit.collider.GetComponentInParent<BoardAutoBlock>();
                if (boardAutoBlock != null)
                {
                    LogClick(MouseButton.LeftMouse, boardAutoBlock.AutoBlock);
                    GetActiveController().AutoBlockLeftClicked(boardAutoBlock, hit);
                    return;
                }

                var boardSwitch = hit.collider.GetComponentInParent<BoardSwitch>();
                if (boardSwitch != null)
                {
                    LogClick(MouseButton.LeftMouse, boardSwitch.Switch);
                    boardSwitch.OnPrimaryAction();
                    return;
                }

                var boardTunnelPortal = hit.collider.GetComponentInParent<BoardTunnelPortal>();
                if (boardTunnelPortal != null)
                {
                    LogClick(MouseButton.LeftMouse, boardTunnelPortal.TunnelPortal);
                    GetActiveController().TunnelPortalLeftClicked(boardTunnelPortal);
                    return;
                }

                var boardFreightPlatformEntry = hit.collider.GetComponentInParent<BoardFreightPlatformEntry>();
                if (boardFreightPlatformEntry != null)
                {
                    LogClick(MouseButton.LeftMouse, boardFreightPlatformEntry.FreightPlatformEntry);
                    GetActiveController().FreightPlatformEntryLeftClicked(boardFreightPlatformEntry);
                    return;
                }

                var boardCoachYard = hit.collider.GetComponentInParent<BoardCoachYardEntry>();
                if (boardCoachYard != null)
                {
                    LogClick(MouseButton.LeftMouse, boardCoachYard.CoachYardEntry);
                    GetActiveController().CoachYardEntryLeftClicked(boardCoachYard);
                    return;
                }

                var boardTrack = hit.collider.GetComponentInParent<BoardTrack>();
                if (boardTrack != null)
                {
                    LogClick(MouseButton.LeftMouse, boardTrack.Track);
                    // Only a track click the controller reports as handled stops here. If
                    // TrackLeftClicked returns false, the click goes on to the sink entry check
                    // and, failing that, to the nothing-clicked path below.
                    if (GetActiveController().TrackLeftClicked(boardTrack))
                    {
                        return;
                    }
                }

                var boardSinkEntry = hit.collider.GetComponentInParent<BoardSinkEntry>();
                if (boardSinkEntry != null)
                {
                    LogClick(MouseButton.LeftMouse, boardSinkEntry.SinkEntry);
                    GetActiveController().SinkLeftClicked(boardSinkEntry);
                    return;
                }
            }
            // Reached on a miss, on a hit with no matching component, or on an unhandled track.
            // The controller is told, the selection is cleared, and listeners get the empty-action
            // event.
            GetActiveController().NothingLeftClicked();
            GetActiveController().ClearSelection();
            Deps.EventManager.TriggerEmptyPrimaryAction();
        }

        private void CopyBoardPointIfNeeded(BoardPoint boardPoint)
        {
            // Copies the node's settings through the detail panel only when the node shown
            // implements IConfigTransferable and the action modifier is held.
            if (boardPoint != null && boardPoint.GetNodeForVisualState() is Game.Railroad.IConfigTransferable && SecondaryModifKeyPressed())
            {
                Deps.DetailPanel.NodeDetailPanel.CopyClicked();
            }
        }

        private void OnSecondaryClick(InputAction.CallbackContext callbackContext)
        {
            if (Deps.CameraController.CameraPannedThisFrame || IsMouseOverUI())
            {
                return;
            }
            
            hit = Physics2D.Raycast(GetInteractionPositionInWorldPoint(), Vector2.zero, Mathf.Infinity, ActingLayerMask);
            // The selection is cleared before dispatch, even when the click hits nothing.
            GetActiveController().ClearSelection();

            if (hit.collider != null)
            {
                var boardSemaphore = hit.collider.GetComponentInParent<BoardSemaphore>();
                if (boardSemaphore != null)
                {
                    LogClick(MouseButton.RightMouse, boardSemaphore.Semaphore);
                    GetActiveController().SemaphoreRightClicked(boardSemaphore);
                    return;
                }

                var boardTrainAsSecondary = hit.collider.GetComponentInParent<BoardTrain>();
                if (boardTrainAsSecondary != null)
                {
                    LogClick(MouseButton.RightMouse, "Train " + boardTrainAsSecondary.Train.Uuid);
                    GetActiveController().TrainRightClicked(boardTrainAsSecondary);
                    return;
                }

                var boardSwitch = hit.collider.GetComponentInParent<BoardSwitch>();
                if (boardSwitch != null)
                {
                    LogClick(MouseButton.RightMouse, boardSwitch.Switch);
                    boardSwitch.OnSecondaryAction();
                    return;
                }


                var boardAutoBlock = hit.collider.GetComponentInParent<BoardAutoBlock>();
                if (boardAutoBlock != null)
                {
                    LogClick(MouseButton.RightMouse, boardAutoBlock.AutoBlock);
                    // When the block holds trains and the hit collider belongs to an
                    // AutoBlockTrack with a highlighted train, that train is reversed first. The
                    // controller is notified in either case.
                    if (boardAutoBlock.AutoBlock.Trains.Count > 0)
                    {
                        var autoBlockTrack = hit.collider.GetComponentInParent<AutoBlockTrack>();
                        if (autoBlockTrack != null && autoBlockTrack.HighlightedBoardTrain != null)
                        {
                            autoBlockTrack.HighlightedBoardTrain.Train.ToggleReverse(true);
                        }
                    }
                    GetActiveController().AutoBlockRightClicked(boardAutoBlock);
                    return;
                }

                var boardTrackAccessory = hit.collider.GetComponentInParent<BoardTrackAccessory>();
                if (boardTrackAccessory != null)
                {
                    LogClick(MouseButton.RightMouse, boardTrackAccessory.TrackAccessory);
                    GetActiveController().TrackAccessoryRightClicked(boardTrackAccessory.TrackAccessory);
                    // The paste counterpart of the left-click copy: a modifier-held right click on
                    // a config-transferable node pastes into it.
                    PasteBoardPointIfNeeded(boardTrackAccessory);
                    return;
                }

                var boardTunnelPortal = hit.collider.GetComponentInParent<BoardTunnelPortal>();
                if (boardTunnelPortal != null)
                {
                    LogClick(MouseButton.RightMouse, boardTunnelPortal.TunnelPortal);
                    GetActiveController().TunnelPortalRightClicked(boardTunnelPortal);
                    return;
                }

                var boardFreightPlatformEntry = hit.collider.GetComponentInParent<BoardFreightPlatformEntry>();
                if (boardFreightPlatformEntry != null)
                {
                    LogClick(MouseButton.RightMouse, boardFreightPlatformEntry.FreightPlatformEntry);
                    GetActiveController().FreightPlatformEntryRightClicked(boardFreightPlatformEntry);
                    return;
                }

                var boardTrack = hit.collider.GetComponentInParent<BoardTrack>();
                if (boardTrack != null)
                {
                    LogClick(MouseButton.RightMouse, boardTrack.Track);
                    GetActiveController().TrackRightClicked(boardTrack);
                    return;
                }
            }
            // The selection was already cleared above, so only the controller and listeners are
            // told about the empty click.
            GetActiveController().NothingRightClicked();
            Deps.EventManager.TriggerEmptySecondaryAction();
        }

        private void PasteBoardPointIfNeeded(BoardPoint boardPoint)
        {
            if (boardPoint != null && boardPoint.GetNodeForVisualState() is Game.Railroad.IConfigTransferable && SecondaryModifKeyPressed())
            {
                Deps.DetailPanel.NodeDetailPanel.PasteClicked();
            }
        }

        private void OnMiddleClick(InputAction.CallbackContext callbackContext)
        {
            if (Deps.CameraController.CameraPannedThisFrame || IsMouseOverUI())
            {
                return;
            }

            // Middle click checks fewer component types than the other buttons; any other hit ends
            // at the empty-action event, and the controller gets no nothing-clicked callback.
            hit = Physics2D.Raycast(GetInteractionPositionInWorldPoint(), Vector2.zero, Mathf.Infinity, ActingLayerMask);

            if (hit.collider != null)
            {
                var boardTrainAsSecondary = hit.collider.GetComponentInParent<BoardTrain>();
                if (boardTrainAsSecondary != null)
                {
                    LogClick(MouseButton.MiddleMouse, "Train " + boardTrainAsSecondary.Train.Uuid);
                    GetActiveController().TrainMiddleClicked(boardTrainAsSecondary);
                    return;
                }

                var boardSemaphore = hit.collider.GetComponentInParent<BoardSemaphore>();
                if (boardSemaphore != null)
                {
                    LogClick(MouseButton.MiddleMouse, boardSemaphore.Semaphore);
                    GetActiveController().SemaphoreMiddleClicked(boardSemaphore);
                    return;
                }

                var boardTrack = hit.collider.GetComponentInParent<BoardTrack>();
                if (boardTrack != null)
                {
                    LogClick(MouseButton.MiddleMouse, boardTrack.Track);
                    GetActiveController().TrackMiddleClicked(boardTrack);
                    return;
                }

                var boardAutoBlock = hit.collider.GetComponentInParent<BoardAutoBlock>();
                if (boardAutoBlock != null)
                {
                    LogClick(MouseButton.MiddleMouse, boardAutoBlock.AutoBlock);
                    GetActiveController().AutoBlockMiddleClicked(boardAutoBlock);
                    return;
                }
            }

            Deps.EventManager.TriggerEmptyMiddleAction();
        }

        private void OnClosePanel(InputAction.CallbackContext callbackContext)
        {
            // A true result means an open modal took the Escape press, and nothing else happens.
            if (!ModalDialogUiController.CloseWithEscape())
            {
                bool buttonWasActive = false;
                // The pause menu only toggles in Play or Editor mode. In any other mode,
                // Escape does nothing once there is no modal to close.
                if (GameMode.Play == Deps.CurrentMode)
                {
                    // Deactivates any active mode button and reports whether one was active.
                    buttonWasActive = Deps.GameButtons.DeactivateAll();
                }
                else if (GameMode.Editor == Deps.CurrentMode)
                {
                    buttonWasActive = Deps.EditorController.EditorGameButtons.DeactivateAll();
                }

                // For example, the first Escape with a build button active only turns that button
                // off; a second press then opens the pause menu.
                if (!buttonWasActive)
                {
                    if (GameMode.Play == Deps.CurrentMode)
                    {
                        Deps.GameControllers.PauseController.TogglePauseMenu();
                    }
                    else if (GameMode.Editor == Deps.CurrentMode)
                    {
                        Deps.EditorController.EditorPauseController.TogglePauseMenu();
                    }
                }
            }
        }

        /// <summary>
        /// The node overload logs just the node's name through the string overload.
        /// </summary>
        private static void LogClick(MouseButton button, Game.Railroad.Node node)
        {
            LogClick(button, node.Name);
        }
        
        private static void LogClick(MouseButton button, string name)
        {
            Debug.Log("Click [" + button + "]: " + name);
        }

        /// <summary>
        /// Entry point for station sign clicks from outside this class. Only the panning guard
        /// applies here, with no UI-hover check.
        /// </summary>
        public void StationSignClicked(Game.Railroad.Station station)
        {
            if (Deps.CameraController.CameraPannedThisFrame)
            {
                return;
            }
            LogClick(MouseButton.LeftMouse, "Sign " + station.Name);
            GetActiveController().StationSignClicked(station);
        }

        /// <summary>
        /// Forwards straight to the active controller without the panning or UI guards used by the
        /// raycast clicks.
        /// </summary>
        public void TrainClicked(Train train, MonoBehaviour source)
        {
            GetActiveController().TrainLeftClicked(train, source);
        }

        public IBoardInputController GetActiveController()
        {
            return activeController;
        }

        public void SetActiveController(IBoardInputController newActiveController)
        {
            activeController = newActiveController;
        }

        public bool IsMouseOverUI()
        {
            // Uses the same interaction position the board raycasts use, so the UI test and the
            // board hit agree on where the pointer is.
            var pointerData = new PointerEventData(EventSystem.current)
            {
                position = GetInteractionPosition()
            };

            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, raycastResults);

            // A hit counts only if it is on the UI layer and every Canvas on it or its parents is
            // enabled. UI under a disabled canvas therefore does not block board clicks.
            return raycastResults.Any(result => result.gameObject.layer == uiLayer && result.gameObject.GetComponentsInParent<Canvas>().All(c => c.enabled));
        }

        public static bool IsInputBoxFocused()
        {
            // True only when the selected GameObject carries a TMP_InputField.
            return EventSystem.current.currentSelectedGameObject != null &&
                   EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null;
        }

        public Vector2 GetInteractionPosition()
        {
            return inputActions.GameControls.CurrentInteractionPosition.ReadValue<Vector2>();
        }

        public Vector3 GetInteractionPositionInWorldPoint()
        {
            return Deps.MainCamera.ScreenToWorldPoint(GetInteractionPosition());
        }

        public Vector3 GetPinchToZoomInteractionPositionInWorldPoint()
        {
            Vector2 pos1 = inputActions.GameControls.CurrentInteractionPosition.ReadValue<Vector2>();
            Vector2 pos2 = inputActions.GameControls.SecondaryInteractionPosition.ReadValue<Vector2>();
            // The zoom anchor is the screen midpoint of the two touches; for example (100,200) and
            // (300,400) give (200,300), which is then converted to world space.
            Vector2 middle = (pos1 + pos2) / 2;
            return Deps.MainCamera.ScreenToWorldPoint(middle);
        }

        public bool SecondaryModifKeyPressed()
        {
            return secondaryModifKeyPressed;
        }

        public bool PerpetualKeyPressed()
        {
            return perpetualKeyPressed;
        }

        public bool PrecessionKeyPressed()
        {
            return precisionKeyPressed;
        }
        
        private void OnSwitchLanguagePressed(InputAction.CallbackContext obj)
        {
            var availableLocales = LocalizationSettings.AvailableLocales.Locales;
            
            // default to English
            var newLocale = availableLocales.Single(loc => loc.Identifier.Code == "en");
            
            // The current non-English language is remembered before switching, so the next press
            // can return to it.
            if (PlayerSettings.GetLanguage() != "en")
            {
                PlayerSettings.SetPreviousLanguage(PlayerSettings.GetLanguage());
            }
            
            // For example, pressing with French active stores it as previous and switches to
            // English; pressing again switches back to French.
            if (PlayerSettings.GetLanguage() == "en")
            {
                // if previous language is set to a non-English one
                // switch to that language
                if (string.IsNullOrEmpty(PlayerSettings.GetPreviousLanguage()))
                {
                    // English with no remembered language leaves the locale unchanged and sends no
                    // event.
                    return;
                }

                newLocale =
                    availableLocales.Find(loc => loc.Identifier.Code == PlayerSettings.GetPreviousLanguage());
            }
            
            // The choice is saved to player settings before the locale is applied, and the event
            // is raised last so listeners see the new locale already selected.
            PlayerSettings.SetLanguage(newLocale.Identifier.Code);
            LocalizationSettings.SelectedLocale = newLocale;
            
            Ctx.Deps.EventManager.TriggerLanguageSwitched(newLocale);
        }

        public void OnOpenSteamPagePressed(InputAction.CallbackContext callbackContext)
        {
            Ctx.Deps.SocialLinks.OpenSteamPage();
        }
    }
}
