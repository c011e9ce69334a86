using System;
using System.Collections;
using Cinemachine;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Game.Context;
using Game.Controller;
using InputControl;
using UnityEngine;

public class DebugMethodAttribute : Attribute { }

public class BoardCamera : AbstractController
{
    #region Inspector Variables

    public float MoveSpeedMinZoom, MoveSpeedMaxZoom;


    public float MobileMoveSpeedMinZoom, MobileMoveSpeedMaxZoom;

    public CinemachineVirtualCamera GameCamera;

    public Camera RenderTextureCamera;

    #endregion

    #region Private Variables

    Vector2 mouseClickPos;

    bool panning;
    public bool PannedDisabled;
    const int ZoomStep = 2;
    const int MaxZoom = 400;
    /// <summary>
    /// MinZoom is the larger orthographic size (widest view) and MaxZoom the smaller (closest
    /// view), so clamping keeps the size within 400..4000.
    /// </summary>
    const int MinZoom = 4000;

    Vector2 lastPanningDistance;

    private static readonly int MainTex = Shader.PropertyToID("_BlurTex");

    #endregion

    #region Properties

    /// <summary>
    ///  Current view bounds of zoomed or zoomed out world space in the camera.
    /// </summary>
    public Bounds ViewBounds { get; set; }

    /// <summary>
    /// Panning state of the board.
    /// </summary>
    public bool Panning => panning;

    /// <summary>
    /// Is camera panned in this frame
    /// </summary>
    public bool PannedThisFrame { get; private set; }

    /// <summary>
    /// Base zoom value. Zoom factor is managed on input Controller.
    /// </summary>
    float Zoom
    {
        get => GameCamera != null ? GameCamera.m_Lens.OrthographicSize : 0;
        // Setting the zoom clamps it and updates the LOD level: below 1400 is level 0, above 2500
        // is level 2, otherwise level 1. Events fire only when the level actually changes.
        set
        {
            if (value < MaxZoom)
            {
                value = MaxZoom;
            }
            else if (value > MinZoom)
            {
                value = MinZoom;
            }
            GameCamera.m_Lens.OrthographicSize = value;

            if (value < 1400)
            {
                ChangeLodLevel(0);
            }
            else if (value > 2500)
            {
                ChangeLodLevel(2);
            }
            else
            {
                ChangeLodLevel(1);
            }
        }
    }

    /// <summary>
    /// Is Pinching detected via input 
    /// </summary>
    public bool PinchToZoomDetected { get; private set; }

    /// <summary>
    /// Current Lod level.
    /// </summary>
    public int LodLevel => _lodLevel;

    /// <summary>
    /// Getter setter for <see cref="GameCamera"/> on <see cref="CinemachineVirtualCamera"/>'s position.
    /// </summary>
    /// <see cref="GameCamera"/>
    private Vector3 CameraPosition
    {
        get => GameCamera != null ? GameCamera.transform.position : Vector3.zero;
        // Every assignment passes through the view bounds clamp, so a stored target can differ
        // from where the camera ends up.
        set => GameCamera.transform.position = AdjustToViewBounds(value);
    }

    #endregion

    #region Camera Zoom Parameters

    FMOD.Studio.PARAMETER_ID cameraMovingParamID;
    FMOD.Studio.PARAMETER_ID cameraZoomingParamID;
    int _lodLevel;

    #endregion

    #region Monobehaviour Methods

    protected override void Awake()
    {
        base.Awake();

        // Get camera paramter id
        PARAMETER_DESCRIPTION paramDesc;
        RuntimeManager.StudioSystem.getParameterDescriptionByName("camera_moving", out paramDesc);
        cameraMovingParamID = paramDesc.id;
        RuntimeManager.StudioSystem.getParameterDescriptionByName("camera_zooming", out paramDesc);
        cameraZoomingParamID = paramDesc.id;

        _targetPosition = CameraPosition;
        _targetZoom = MaxZoom;
    }

    private void OnEnable()
    {

        Ctx.Deps.InputActions.CameraControls.CameraZoom.performed += OnCameraZoom;
        Ctx.Deps.InputActions.CameraControls.CameraZoomUp.performed += OnCameraZoomUp;
        Ctx.Deps.InputActions.CameraControls.CameraZoomDown.performed += OnCameraZoomDown;
        Ctx.Deps.InputActions.CameraControls.CameraMove.performed += OnCameraMove;

        Ctx.Deps.InputActions.GameControls.PrimaryAction.canceled += CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.canceled += CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.MiddleAction.canceled += CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.PrimaryAction.started += CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.started += CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.MiddleAction.started += CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.SecondaryTouchContact.started += OnPinchToZoomStart;
        Ctx.Deps.InputActions.GameControls.SecondaryTouchContact.canceled += OnPinchToZoomEnd;
        Ctx.Deps.InputActions.CameraControls.DoubleTap.performed += OnDoubleTabPerformed;
    }

    private void OnDisable()
    {
        Ctx.Deps.InputActions.CameraControls.CameraZoom.performed -= OnCameraZoom;
        Ctx.Deps.InputActions.CameraControls.CameraZoomUp.performed -= OnCameraZoomUp;
        Ctx.Deps.InputActions.CameraControls.CameraZoomDown.performed -= OnCameraZoomDown;
        Ctx.Deps.InputActions.CameraControls.CameraMove.performed -= OnCameraMove;

        Ctx.Deps.InputActions.GameControls.PrimaryAction.canceled -= CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.canceled -= CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.MiddleAction.canceled -= CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.PrimaryAction.started -= CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.started -= CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.MiddleAction.started -= CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.SecondaryTouchContact.started -= OnPinchToZoomStart;
        Ctx.Deps.InputActions.GameControls.SecondaryTouchContact.canceled -= OnPinchToZoomEnd;
        Ctx.Deps.InputActions.CameraControls.DoubleTap.performed -= OnDoubleTabPerformed;
    }

    private void OnDoubleTabPerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        // Double tap first centers on the tapped point, then zooms in by 50 units of input.
        AdjustZoom(50, Deps.InputController.GetInteractionPositionInWorldPoint());
    }
    /// <summary>
    /// Losing focus ends any pan, because the release event may never arrive.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus) return;
        StopPanning();
    }

    #endregion

    #region Panning Methods

    /// <summary>
    /// Trigger Camera Movement with moving values on Primary or Secondary Action
    /// </summary>
    /// <param name="obj"> It is not used. We just need obj to match the parameters of the method used as delegate </param>
    private void CameraMoveStart(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        // Presses over UI never start a pan.
        if (Ctx.Deps.InputController.IsMouseOverUI())
        {
            return;
        }

        var primaryActionPosition = Deps.InputController.GetInteractionPositionInWorldPoint();
        // Ignores a second press while a pan is active, such as the second finger of a pinch, so
        // the drag origin is not reset.
        if (panning)
        {
            //forPinchToZoom
            return;
        }

        if (PannedDisabled)
        {
            return;
        }

        mouseClickPos = primaryActionPosition;
        panning = true;
        PannedThisFrame = false;
    }

    private void CameraMoveEnd(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        StopPanning();
    }

    /// <summary>
    /// Adjust Position on Board.
    /// </summary>
    /// <param name="obj">  obj is InputAction.CallbackContext value, it holds ReadValue&lt;Vector2&gt; value in it </param> Enter Player Input signals from mouse or touch screen
    private void OnCameraMove(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        if (InputController.IsInputBoxFocused())
        {
            return;
        }

        AdjustPosition(obj.ReadValue<Vector2>() * 1);
    }

    private void OnCameraZoom(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        var delta = ctx.ReadValue<float>();
        if (delta == 0)
        {
            // Input is not zoom input, it is for trying to switch between zoom axes if it is implemented.
            return;
        }

        if (Ctx.Deps.InputController.IsMouseOverUI())
        {
            // Input is over UI, we do not want to zoom when we are zooming in UI.
            return;
        }
        if (Ctx.Deps.GameControllers?.RoutingController.IsConnectionPreselected ?? false)
        {
            // Zooming while connections are selected stops connections from working.
            return;
        }

        AdjustZoom(delta);
    }

    private void OnCameraZoomUp(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
    {
        AdjustZoom(250);
    }

    private void OnCameraZoomDown(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
    {
        AdjustZoom(-250);
    }

    private float _targetZoom;
    private bool _zoomSlowModifier;

    #endregion
    #region Update

    private void Update()
    {
        // Target zoom is clamped again here because MoveToBound and SavedBoardCamera.Load assign
        // it directly without clamping.
        if (_targetZoom < MaxZoom)
        {
            _targetZoom = MaxZoom;
        }
        else if (_targetZoom > MinZoom)
        {
            _targetZoom = MinZoom;
        }
        // Zooming stops once within 0.1 of the target; between 0.1 and 0.2 it snaps to the target
        // so the lerp does not creep forever, and the zooming sound parameter is reset.
        if (Math.Abs(Zoom - _targetZoom) > 0.1)
        {
            if (Math.Abs(Zoom - _targetZoom) > 0.2)
            {
                // Exponential easing: each frame closes 10% of the gap, or 5% when a slow move is
                // active, so speed depends on frame rate.
                Zoom = Mathf.Lerp(Zoom, _targetZoom, _zoomSlowModifier ? 0.05f : 0.1f);
                RuntimeManager.StudioSystem.setParameterByID(cameraZoomingParamID, 1);
            }
            else
            {
                Zoom = _targetZoom;
                RuntimeManager.StudioSystem.setParameterByID(cameraZoomingParamID, 0);
            }

            // Ties camera depth to zoom: at Zoom 400 the z target is -50, at Zoom 4000 it is
            // -1850, so every zoom change also moves the target depth.
            _targetPosition = new Vector3(_targetPosition.x, _targetPosition.y, -(Zoom - MaxZoom + 100) / 2f);
        }
        else
        {
            RuntimeManager.StudioSystem.setParameterByID(cameraZoomingParamID, 0);
        }

        if (Vector3.Distance(_targetPosition, CameraPosition) > 0.05)
        {
            if (_zoomSlowModifier)
            {
                CameraPosition = Vector3.Lerp(CameraPosition, _targetPosition, 0.1f);
                // Returning here skips clearing the slow flag; it is only cleared once the camera
                // is within 0.05 of the target.
                return;
            }
            // While panning, position follows at 20% per frame; otherwise at 90%, so programmatic
            // jumps land almost immediately.
            CameraPosition = Vector3.Lerp(CameraPosition, _targetPosition, panning ? 0.2f : 0.9f);
        }
        else
        {
            _zoomSlowModifier = false;
        }
    }
    /// <summary>
    /// Sets the middle position of current pinch to zoom pointers at start of pinch to zoom
    /// </summary>
    public void SetPinchToZoomStartInteractionPosition(Vector2 currentMiddlePointPosition)
    {
        mouseClickPos = currentMiddlePointPosition;
    }

    /// <summary>
    /// Sets the middle position of current pinch to zoom pointers after end of pinch to zoom
    /// </summary>
    /// <param name="currentInteractionPosition"></param>
    public void SetCurrentInteractionPositionAfterPinchToZoomEnd(Vector2 currentInteractionPosition)
    {
        mouseClickPos = currentInteractionPosition;
    }
    /// <summary>
    /// Adjust camera position if panned. 
    /// </summary>
    private void LateUpdate()
    {
        if (!panning) PannedThisFrame = false;

        if (panning)
        {
            // During a pinch the reference is the pinch midpoint, matching the start point stored
            // in OnPinchToZoomStart.
            Vector2 currentPosition = PinchToZoomDetected ? Deps.InputController.GetPinchToZoomInteractionPositionInWorldPoint()
                : Deps.InputController.GetInteractionPositionInWorldPoint();

            lastPanningDistance = currentPosition - mouseClickPos;


            // A drag only counts as a pan after the pointer moves more than 30 units from the
            // press point. Once crossed, it stays true until panning stops.
            PannedThisFrame = PannedThisFrame || lastPanningDistance.magnitude > 30;

            if (!PannedThisFrame) return;
            // Subtracting the pointer drift from the drag start keeps the grabbed world point
            // under the pointer. The target is set to match so Update does not pull the camera
            // back.
            _targetPosition = CameraPosition = CameraPosition - new Vector3(lastPanningDistance.x, lastPanningDistance.y, 0);
            RuntimeManager.StudioSystem.setParameterByID(cameraMovingParamID, 1);
        }
    }

    public void StopPanning()
    {
        if (!panning) return;
        RuntimeManager.StudioSystem.setParameterByID(cameraMovingParamID, 0);
        panning = false;
    }
    #endregion
    #region Public Controller Methods

    /// <summary>
    /// Move camera to bounds.
    /// </summary>
    /// <param name="bounds">   Bounds of GameObject you trying get close to.</param>
    /// <param name="instant">  Instant camera position without a smoothing.</param>
    /// <param name="zoom">     
    ///     For zooming options, 
    ///     true: zoom to bounds with bounds sizes. 
    ///     false: do not zoom. </param>
    /// <param name="slowMove"></param>
    /// <param name="moveBackAfter"></param>
    /// for smoothing camera position.
    public void MoveToBound(Bounds bounds, bool instant = false, bool zoom = false, bool slowMove = false, float moveBackAfter = -1)
    {
        var c = bounds.center;

        // A bounds centered exactly at the origin is treated as no target and ignored.
        if (c.Equals(Vector3.zero)) return;

        if (instant)
        {
            // Centers with a fixed 10-unit offset and a z of -100. Depth is then overwritten by
            // Update whenever zoom is still changing.
            _targetPosition = CameraPosition = c = new Vector3(bounds.center.x - 10f, bounds.center.y - 10, -100);
        }
        else
        {
            _targetPosition = new Vector3(bounds.center.x - 10f, bounds.center.y - 10, -100);
            _zoomSlowModifier = slowMove;

        }

        if (moveBackAfter >= 0)
        {
            // Captures CameraPosition after an instant move but before a smooth one. For a smooth
            // move, this records the starting position, so the camera returns there after the
            // delay.
            StartCoroutine(DelayedMove(moveBackAfter, CameraPosition, slowMove));
        }

        if (!zoom) return;
        var screenAspectRatio = Deps.MainCamera.aspect;
        // Subtracting 50 leaves a margin from the bounds size. Bounds with a height of 50 or less
        // give a zero or negative divisor.
        var gridWidthHeightRatio = (bounds.size.x - 50) / (bounds.size.y - 50);
        float zoomValue;
        // When the screen is wider than the bounds, height decides the fit. Otherwise the size
        // grows by the ratio: bounds ratio 2 on a 1.5 screen gives 1.33 × 0.75 × height.
        if (screenAspectRatio >= gridWidthHeightRatio)
        {
            zoomValue = bounds.size.y * 0.75f;
        }
        else
        {
            var resultScreenZoomFactor = gridWidthHeightRatio / screenAspectRatio;
            zoomValue = bounds.size.y * 0.75f * resultScreenZoomFactor;
        }

        if (instant)
        {
            _targetZoom = Zoom = zoomValue;
        }
        else
        {
            _targetZoom = zoomValue;
        }
    }

    /// <summary>
    /// Restores the saved position after the delay, but leaves zoom unchanged.
    /// </summary>
    IEnumerator DelayedMove(float delay, Vector3 moveTo, bool slowMove)
    {
        yield return new WaitForSeconds(delay);
        _targetPosition = moveTo;
        _zoomSlowModifier = slowMove;
    }

    /// <summary>
    /// Moves camera by the given delta, scaled with the current zoom.
    /// </summary>
    /// <param name="delta"> Movement input.</param>
    public void AdjustPosition(Vector2 delta)
    {
        // Despite its name, this is the larger axis magnitude, so speed grows with input strength
        // as well as with the multiplier.
        var sqrMagnitude = Math.Max(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
        // The interpolation factor goes from 0 at the closest zoom to 1 at the widest, because
        // 3600 is MinZoom minus MaxZoom.
        var moveMultiplier = Mathf.Lerp(MoveSpeedMinZoom, MoveSpeedMaxZoom, (_targetZoom - MaxZoom) / 3600) * sqrMagnitude * Time.deltaTime;
        _targetPosition = CameraPosition = CameraPosition + ((Vector3)delta) * moveMultiplier;
        Ctx.Deps.EventManager.TriggerCameraMovedAction(moveMultiplier);
    }

    private Vector3 _targetPosition;
    private UnityEngine.Coroutine zoomCoroutine;

    /// <summary>
    /// Adjust Zoom with ZoomFactor. It is managed on Input Controller.
    /// </summary>
    /// <param name="delta">Delta of input. Defines the direction and speed of zoom. Zoomin or zoom out.</param>
    public void AdjustZoom(float delta)
    {
        // Positive delta lowers the orthographic size, which zooms in. For example, a delta of 250
        // with a factor of 1 shrinks the target by 500.
        _targetZoom -= delta * ZoomFactorProcessor.Factor * ZoomStep;
        if (_targetZoom < MaxZoom)
        {
            _targetZoom = MaxZoom;
        }
        else if (_targetZoom > MinZoom)
        {
            _targetZoom = MinZoom;
        }
        Deps.EventManager.TriggerCameraZoomed(delta);
    }

    /// <summary>
    /// Adjust Zoom With zoomPosition, position of zoom. Calculates zoom with ZoomStepo
    /// </summary>
    /// <param name="delta">Delta of input. Defines the direction and speed of zoom. Zoomin or zoom out.</param>
    /// <param name="zoomPosition">Position of zoom center on camera. Local zoomTo.</param>
    private void AdjustZoom(float delta, Vector2 zoomPosition)
    {
        // Moves the camera center to the zoom point before zooming, so the view zooms toward that
        // point.
        var mouseToCenterDistance = zoomPosition - (Vector2)CameraPosition;

        PannedThisFrame = PannedThisFrame || mouseToCenterDistance.magnitude > 30;
        _targetPosition = CameraPosition = CameraPosition + new Vector3(mouseToCenterDistance.x, mouseToCenterDistance.y, 0);
        AdjustZoom(delta);
    }

    /// <summary>
    /// Adjust position instant over after setting bound edges.
    /// </summary>
    /// <param name="position">Target position for camera to move.</param>
    /// <returns></returns>
    private Vector3 AdjustToViewBounds(Vector3 position)
    {
        // Works in screen space: the view bounds edges are projected, padded by at least the given
        // pixel margins or the screen size, and the position is shifted back when an edge comes
        // into view.
        var currentZoomPosition = Deps.MainCamera.WorldToScreenPoint(position);
        var zoomOffsetDown = (Deps.MainCamera.WorldToScreenPoint(ViewBounds.min).y - Math.Max(200, Deps.MainCamera.pixelHeight));
        var zoomOffsetUp = (Deps.MainCamera.WorldToScreenPoint(ViewBounds.max).y + Math.Max(100, Deps.MainCamera.pixelHeight));

        var zoomOffsetLeft = Deps.MainCamera.WorldToScreenPoint(ViewBounds.min).x - Math.Max(500, Deps.MainCamera.pixelWidth);
        var zoomOffsetRight = (Deps.MainCamera.WorldToScreenPoint(ViewBounds.max).x + Math.Max(300, Deps.MainCamera.pixelWidth));

        var isOnLeftBoundEdge = zoomOffsetLeft > 0;
        var isOnRightBoundEdge = zoomOffsetRight < Screen.width;

        // Left takes priority over right, and the up check over the down check, so only one
        // correction per axis is applied.
        if (isOnLeftBoundEdge)
        {
            currentZoomPosition.x += zoomOffsetLeft;
            if (panning)
            {
                // While panning, the drag origin is shifted by the same amount. Without this,
                // LateUpdate would keep pushing against the edge every frame.
                var posOnMouseClick = Deps.MainCamera.WorldToScreenPoint(mouseClickPos);
                posOnMouseClick.x += zoomOffsetLeft;
                mouseClickPos.x = Deps.MainCamera.ScreenToWorldPoint(posOnMouseClick).x;
            }
        }
        else if (isOnRightBoundEdge)
        {
            currentZoomPosition.x += zoomOffsetRight - Screen.width;
            if (panning)
            {
                var posOnMouseClick = Deps.MainCamera.WorldToScreenPoint(mouseClickPos);
                posOnMouseClick.x += zoomOffsetRight - Screen.width;
                mouseClickPos.x = Deps.MainCamera.ScreenToWorldPoint(posOnMouseClick).x;
            }
        }

        var isOnUpBoundEdge = zoomOffsetDown > 0;
        var isOnDownBoundEdge = zoomOffsetUp < Screen.height;
        if (isOnUpBoundEdge)
        {
            currentZoomPosition.y += zoomOffsetDown;
            if (panning)
            {
                var posOnMouseClick = Deps.MainCamera.WorldToScreenPoint(mouseClickPos);
                posOnMouseClick.y += zoomOffsetDown;
                mouseClickPos.y = Deps.MainCamera.ScreenToWorldPoint(posOnMouseClick).y;
            }
        }
        else if (isOnDownBoundEdge)
        {
            currentZoomPosition.y += zoomOffsetUp - Screen.height;
            if (panning)
            {
                var posOnMouseClick = Deps.MainCamera.WorldToScreenPoint(mouseClickPos);
                posOnMouseClick.y += zoomOffsetUp - Screen.height;
                mouseClickPos.y = Deps.MainCamera.ScreenToWorldPoint(posOnMouseClick).y;
            }
        }
        return Deps.MainCamera.ScreenToWorldPoint(currentZoomPosition);
    }

    /// <summary>
    /// Changes and dispatches lod levels.
    /// </summary>
    /// <param name="newLevel">New lod level value.</param>
    private void ChangeLodLevel(int newLevel)
    {
        if (_lodLevel == newLevel) return;

        _lodLevel = newLevel;
        Deps.EventManager.TriggerLodChanged(newLevel);
    }

    /// <summary>
    /// Coroutine method to track if user holding fingers to the screen.
    /// Tracks for ongoing fingers for distance.
    ///     Increasing distance zooms in, decreasing distance zooms out.
    /// </summary>
    private IEnumerator PinchToZoomDetection()
    {
        // Distance between the two touch points in screen pixels. Every 10 pixels of spread
        // becomes one unit of zoom input per frame.
        float previousDistance = Vector2.Distance(Deps.InputActions.GameControls.CurrentInteractionPosition.ReadValue<Vector2>(),
            Deps.InputActions.GameControls.SecondaryInteractionPosition.ReadValue<Vector2>());
        while (true)
        {
            var currentDistance = Vector2.Distance(Deps.InputActions.GameControls.CurrentInteractionPosition.ReadValue<Vector2>(),
                Deps.InputActions.GameControls.SecondaryInteractionPosition.ReadValue<Vector2>());

            float distanceChange = currentDistance - previousDistance;
            distanceChange /= 10;
            AdjustZoom(distanceChange);

            previousDistance = currentDistance;
            // Runs until OnPinchToZoomEnd stops it; each pass applies only that frame's change in
            // spread.
            yield return new WaitForEndOfFrame();
        }
    }

    private void OnPinchToZoomStart(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
    {
        SetPinchToZoomStartInteractionPosition(Deps.InputController.GetPinchToZoomInteractionPositionInWorldPoint());
        PinchToZoomDetected = true;
        zoomCoroutine = StartCoroutine(PinchToZoomDetection());

    }

    private void OnPinchToZoomEnd(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
    {
        PinchToZoomDetected = false;
        // Assumes the start event already stored a coroutine; the end handler must follow a
        // matching start.
        StopCoroutine(zoomCoroutine);
        SetCurrentInteractionPositionAfterPinchToZoomEnd(Deps.InputController.GetInteractionPositionInWorldPoint());
    }

    #endregion

    /// <summary>
    /// Saves position and orthographic size so the view can be restored later. Load applies both
    /// instantly and sets the targets so Update does not drift away.
    /// </summary>
    [Serializable]
    public class SavedBoardCamera
    {
        private readonly float x;
        private readonly float y;
        private readonly float z;
        private readonly float zoom;
        public SavedBoardCamera()
        {
        }

        public SavedBoardCamera(BoardCamera boardCamera)
        {
            x = boardCamera.CameraPosition.x;
            y = boardCamera.CameraPosition.y;
            z = boardCamera.CameraPosition.z;
            zoom = boardCamera.Zoom;
        }

        public void Load(BoardCamera boardCamera)
        {
            boardCamera._targetPosition = boardCamera.CameraPosition = new Vector3(x, y, z);
            // Assigning Zoom clamps the value and updates the LOD level, and the target gets the
            // clamped value.
            boardCamera._targetZoom = boardCamera.Zoom = zoom;
        }
    }
}
