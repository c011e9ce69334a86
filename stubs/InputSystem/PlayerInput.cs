// Stand-in for Unity Input System: PlayerInput, InputUser, VirtualMouseInput and the 'Rebinding UI' sample component RebindActionUI.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum PlayerNotifications
    {
        SendMessages,
        BroadcastMessages,
        InvokeUnityEvents,
        InvokeCSharpEvents
    }

    public partial class PlayerInput : MonoBehaviour
    {
        private static readonly List<PlayerInput> s_AllActivePlayers = new List<PlayerInput>();

        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private string m_DefaultControlScheme;
        [SerializeField] private string m_DefaultActionMap;
        [SerializeField] private bool m_NeverAutoSwitchControlSchemes;
        [SerializeField] private PlayerNotifications m_NotificationBehavior;
        private string m_CurrentControlScheme;
        private InputActionMap m_CurrentActionMap;
        private InputUser m_User;
        private bool m_InputActive;
        private bool m_Subscribed;
        private Action<InputAction.CallbackContext> m_ActionTriggered;

        public static ReadOnlyArray<PlayerInput> all => s_AllActivePlayers.ToArray();
        public static bool isSinglePlayer => s_AllActivePlayers.Count <= 1;

        public Camera camera { get; set; }
        public int playerIndex => s_AllActivePlayers.IndexOf(this);
        public InputUser user => m_User;
        public ReadOnlyArray<InputDevice> devices => m_User.valid ? m_User.pairedDevices : new ReadOnlyArray<InputDevice>(new InputDevice[0]);
        public string currentControlScheme => m_CurrentControlScheme ?? m_DefaultControlScheme;
        public string defaultControlScheme { get => m_DefaultControlScheme; set => m_DefaultControlScheme = value; }
        public string defaultActionMap { get => m_DefaultActionMap; set => m_DefaultActionMap = value; }
        public bool neverAutoSwitchControlSchemes { get => m_NeverAutoSwitchControlSchemes; set => m_NeverAutoSwitchControlSchemes = value; }
        public PlayerNotifications notificationBehavior { get => m_NotificationBehavior; set => m_NotificationBehavior = value; }
        public bool inputIsActive => m_InputActive;
        public bool hasMissingRequiredDevices => false;

        public event Action<InputAction.CallbackContext> onActionTriggered
        {
            add => m_ActionTriggered += value;
            remove => m_ActionTriggered -= value;
        }

        public event Action<PlayerInput> onControlsChanged;
        public event Action<PlayerInput> onDeviceLost;
        public event Action<PlayerInput> onDeviceRegained;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (m_Actions == value)
                {
                    return;
                }
                bool wasActive = m_InputActive;
                Unsubscribe();
                if (wasActive)
                {
                    DeactivateInput();
                }
                m_Actions = value;
                m_CurrentActionMap = null;
                if (isActiveAndEnabled)
                {
                    Subscribe();
                    ActivateInput();
                }
            }
        }

        public InputActionMap currentActionMap
        {
            get => m_CurrentActionMap;
            set
            {
                m_CurrentActionMap?.Disable();
                m_CurrentActionMap = value;
                if (m_InputActive)
                {
                    m_CurrentActionMap?.Enable();
                }
            }
        }

        private void OnEnable()
        {
            if (!s_AllActivePlayers.Contains(this))
            {
                s_AllActivePlayers.Add(this);
            }
            if (!m_User.valid)
            {
                m_User = InputUser.CreateUserWithoutPairedDevices();
            }
            if (m_Actions != null)
            {
                m_User.AssociateActionsWithUser(m_Actions);
                Subscribe();
                ActivateInput();
            }
        }

        private void OnDisable()
        {
            s_AllActivePlayers.Remove(this);
            Unsubscribe();
            DeactivateInput();
        }

        private void Subscribe()
        {
            if (m_Subscribed || m_Actions == null)
            {
                return;
            }
            foreach (InputActionMap map in m_Actions.actionMaps)
            {
                map.actionTriggered += OnMapActionTriggered;
            }
            m_Subscribed = true;
        }

        private void Unsubscribe()
        {
            if (!m_Subscribed || m_Actions == null)
            {
                return;
            }
            foreach (InputActionMap map in m_Actions.actionMaps)
            {
                map.actionTriggered -= OnMapActionTriggered;
            }
            m_Subscribed = false;
        }

        private void OnMapActionTriggered(InputAction.CallbackContext context)
        {
            InputDevice device = context.control?.device;
            if (device != null && !m_NeverAutoSwitchControlSchemes && m_Actions != null)
            {
                foreach (InputControlScheme scheme in m_Actions.controlSchemes)
                {
                    if (scheme.SupportsDevice(device))
                    {
                        if (!string.Equals(scheme.name, m_CurrentControlScheme, StringComparison.Ordinal))
                        {
                            m_CurrentControlScheme = scheme.name;
                            if (m_User.valid && Array.IndexOf(m_User.pairedDevices.ToArray(), device) < 0)
                            {
                                InputUser.PerformPairingWithDevice(device, m_User);
                            }
                            onControlsChanged?.Invoke(this);
                        }
                        break;
                    }
                }
            }
            m_ActionTriggered?.Invoke(context);
        }

        public void ActivateInput()
        {
            if (m_Actions == null)
            {
                return;
            }
            m_InputActive = true;
            if (m_CurrentActionMap == null && !string.IsNullOrEmpty(m_DefaultActionMap))
            {
                m_CurrentActionMap = m_Actions.FindActionMap(m_DefaultActionMap);
            }
            if (m_CurrentActionMap != null)
            {
                m_CurrentActionMap.Enable();
            }
            else
            {
                m_Actions.Enable();
            }
        }

        public void DeactivateInput()
        {
            m_InputActive = false;
            if (m_CurrentActionMap != null)
            {
                m_CurrentActionMap.Disable();
            }
            else
            {
                m_Actions?.Disable();
            }
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            currentActionMap = m_Actions?.FindActionMap(mapNameOrId, true);
        }

        public bool SwitchCurrentControlScheme(params InputDevice[] devices)
        {
            if (m_Actions == null || devices == null || devices.Length == 0)
            {
                return false;
            }
            foreach (InputControlScheme scheme in m_Actions.controlSchemes)
            {
                if (scheme.SupportsDevice(devices[0]))
                {
                    SwitchCurrentControlScheme(scheme.name, devices);
                    return true;
                }
            }
            return false;
        }

        public void SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            m_CurrentControlScheme = controlScheme;
            if (m_User.valid && devices != null)
            {
                m_User.UnpairDevices();
                foreach (InputDevice device in devices)
                {
                    InputUser.PerformPairingWithDevice(device, m_User);
                }
            }
            onControlsChanged?.Invoke(this);
        }

        public static PlayerInput GetPlayerByIndex(int playerIndex) => playerIndex >= 0 && playerIndex < s_AllActivePlayers.Count ? s_AllActivePlayers[playerIndex] : null;
    }
}

namespace UnityEngine.InputSystem.Users
{
    [Flags]
    public enum InputUserPairingOptions
    {
        None = 0,
        ForcePlatformUserAccountSelection = 1 << 0,
        ForceNoPlatformUserAccountSelection = 1 << 1,
        UnpairCurrentDevicesFromUser = 1 << 3
    }

    public enum InputUserChange
    {
        Added,
        Removed,
        DevicePaired,
        DeviceUnpaired,
        DeviceLost,
        DeviceRegained,
        AccountChanged,
        AccountNameChanged,
        AccountSelectionInProgress,
        AccountSelectionCanceled,
        AccountSelectionComplete,
        ControlSchemeChanged,
        ControlsChanged
    }

    public partial struct InputUser : IEquatable<InputUser>
    {
        public const uint InvalidId = 0;

        private sealed partial class UserData
        {
            public uint id;
            public readonly List<InputDevice> devices = new List<InputDevice>();
            public IInputActionCollection actions;
            public InputControlScheme? controlScheme;
        }

        private static readonly List<UserData> s_Users = new List<UserData>();
        private static uint s_NextId = 1;
        private readonly uint m_Id;

        private InputUser(uint id)
        {
            m_Id = id;
        }

        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        public static bool listenForUnpairedDeviceActivity { get; set; }

        public static ReadOnlyArray<InputUser> all
        {
            get
            {
                InputUser[] users = new InputUser[s_Users.Count];
                for (int i = 0; i < users.Length; i++)
                {
                    users[i] = new InputUser(s_Users[i].id);
                }
                return users;
            }
        }

        private UserData Data
        {
            get
            {
                uint ownId = m_Id;
                return s_Users.Find(u => u.id == ownId);
            }
        }

        public bool valid => m_Id != InvalidId && Data != null;
        public uint id => m_Id;
        public int index
        {
            get
            {
                uint ownId = m_Id;
                return s_Users.FindIndex(u => u.id == ownId);
            }
        }
        public ReadOnlyArray<InputDevice> pairedDevices => Data != null ? Data.devices.ToArray() : new InputDevice[0];
        public IInputActionCollection actions => Data?.actions;
        public InputControlScheme? controlScheme => Data?.controlScheme;

        public static InputUser CreateUserWithoutPairedDevices()
        {
            UserData data = new UserData { id = s_NextId++ };
            s_Users.Add(data);
            InputUser user = new InputUser(data.id);
            onChange?.Invoke(user, InputUserChange.Added, null);
            return user;
        }

        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = default, InputUserPairingOptions options = InputUserPairingOptions.None)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            if (!user.valid)
            {
                user = CreateUserWithoutPairedDevices();
            }
            UserData data = user.Data;
            if ((options & InputUserPairingOptions.UnpairCurrentDevicesFromUser) != 0)
            {
                user.UnpairDevices();
            }
            if (!data.devices.Contains(device))
            {
                data.devices.Add(device);
                onChange?.Invoke(user, InputUserChange.DevicePaired, device);
            }
            return user;
        }

        public static InputUser? FindUserPairedToDevice(InputDevice device)
        {
            foreach (UserData data in s_Users)
            {
                if (data.devices.Contains(device))
                {
                    return new InputUser(data.id);
                }
            }
            return null;
        }

        public void AssociateActionsWithUser(IInputActionCollection actions)
        {
            UserData data = Data ?? throw new InvalidOperationException("User is not valid");
            data.actions = actions;
        }

        public void ActivateControlScheme(string schemeName)
        {
            UserData data = Data ?? throw new InvalidOperationException("User is not valid");
            foreach (InputControlScheme scheme in data.actions != null ? data.actions.controlSchemes : new ReadOnlyArray<InputControlScheme>(new InputControlScheme[0]))
            {
                if (string.Equals(scheme.name, schemeName, StringComparison.OrdinalIgnoreCase))
                {
                    data.controlScheme = scheme;
                    onChange?.Invoke(this, InputUserChange.ControlSchemeChanged, null);
                    return;
                }
            }
            throw new ArgumentException("Cannot find control scheme '" + schemeName + "'", nameof(schemeName));
        }

        public void UnpairDevice(InputDevice device)
        {
            UserData data = Data;
            if (data != null && data.devices.Remove(device))
            {
                onChange?.Invoke(this, InputUserChange.DeviceUnpaired, device);
            }
        }

        public void UnpairDevices()
        {
            UserData data = Data;
            if (data == null)
            {
                return;
            }
            foreach (InputDevice device in data.devices.ToArray())
            {
                UnpairDevice(device);
            }
        }

        public void UnpairDevicesAndRemoveUser()
        {
            UnpairDevices();
            UserData data = Data;
            if (data != null)
            {
                s_Users.Remove(data);
                onChange?.Invoke(this, InputUserChange.Removed, null);
            }
        }

        public bool Equals(InputUser other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is InputUser other && Equals(other);
        public override int GetHashCode() => (int)m_Id;
        public static bool operator ==(InputUser a, InputUser b) => a.m_Id == b.m_Id;
        public static bool operator !=(InputUser a, InputUser b) => a.m_Id != b.m_Id;
        public override string ToString() => valid ? "User #" + index : "<Invalid>";
    }
}

namespace UnityEngine.InputSystem.UI
{
    public partial class VirtualMouseInput : MonoBehaviour
    {
        public enum CursorMode
        {
            SoftwareCursor,
            HardwareCursorIfAvailable
        }

        [SerializeField] private CursorMode m_CursorMode;
        [SerializeField] private UnityEngine.UI.Graphic m_CursorGraphic;
        [SerializeField] private RectTransform m_CursorTransform;
        [SerializeField] private float m_CursorSpeed = 400f;
        [SerializeField] private float m_ScrollSpeed = 45f;
        [SerializeField] private InputActionProperty m_StickAction;
        [SerializeField] private InputActionProperty m_LeftButtonAction;
        [SerializeField] private InputActionProperty m_MiddleButtonAction;
        [SerializeField] private InputActionProperty m_RightButtonAction;
        [SerializeField] private InputActionProperty m_ScrollWheelAction;
        private Mouse m_VirtualMouse;

        public CursorMode cursorMode { get => m_CursorMode; set => m_CursorMode = value; }
        public UnityEngine.UI.Graphic cursorGraphic { get => m_CursorGraphic; set => m_CursorGraphic = value; }
        public RectTransform cursorTransform { get => m_CursorTransform; set => m_CursorTransform = value; }
        public float cursorSpeed { get => m_CursorSpeed; set => m_CursorSpeed = value; }
        public float scrollSpeed { get => m_ScrollSpeed; set => m_ScrollSpeed = value; }
        public Mouse virtualMouse => m_VirtualMouse;
        public InputActionProperty stickAction { get => m_StickAction; set => m_StickAction = value; }
        public InputActionProperty leftButtonAction { get => m_LeftButtonAction; set => m_LeftButtonAction = value; }
        public InputActionProperty middleButtonAction { get => m_MiddleButtonAction; set => m_MiddleButtonAction = value; }
        public InputActionProperty rightButtonAction { get => m_RightButtonAction; set => m_RightButtonAction = value; }
        public InputActionProperty scrollWheelAction { get => m_ScrollWheelAction; set => m_ScrollWheelAction = value; }

        protected void OnEnable()
        {
            if (m_VirtualMouse == null)
            {
                m_VirtualMouse = InputSystem.AddDevice<Mouse>("VirtualMouse");
            }
            else if (!m_VirtualMouse.added)
            {
                InputSystem.AddDevice(m_VirtualMouse);
            }
            if (m_CursorTransform != null)
            {
                m_VirtualMouse.position.StandInSetValue(m_CursorTransform.anchoredPosition);
            }
            HookButton(m_LeftButtonAction.action, m_VirtualMouse.leftButton, true);
            HookButton(m_MiddleButtonAction.action, m_VirtualMouse.middleButton, true);
            HookButton(m_RightButtonAction.action, m_VirtualMouse.rightButton, true);
            m_StickAction.action?.Enable();
            m_ScrollWheelAction.action?.Enable();
        }

        protected void OnDisable()
        {
            HookButton(m_LeftButtonAction.action, null, false);
            HookButton(m_MiddleButtonAction.action, null, false);
            HookButton(m_RightButtonAction.action, null, false);
            if (m_VirtualMouse != null && m_VirtualMouse.added)
            {
                InputSystem.RemoveDevice(m_VirtualMouse);
            }
        }

        private readonly Dictionary<InputAction, Action<InputAction.CallbackContext>> m_ButtonHandlers = new Dictionary<InputAction, Action<InputAction.CallbackContext>>();

        private void HookButton(InputAction action, Controls.ButtonControl button, bool hook)
        {
            if (action == null)
            {
                return;
            }
            if (m_ButtonHandlers.TryGetValue(action, out Action<InputAction.CallbackContext> existing))
            {
                action.started -= existing;
                action.canceled -= existing;
                m_ButtonHandlers.Remove(action);
            }
            if (!hook || button == null)
            {
                return;
            }
            Action<InputAction.CallbackContext> handler = context => button.StandInSetValue(context.canceled ? 0f : 1f);
            action.started += handler;
            action.canceled += handler;
            m_ButtonHandlers[action] = handler;
            action.Enable();
        }

        protected void Update()
        {
            if (m_VirtualMouse == null)
            {
                return;
            }
            InputAction stick = m_StickAction.action;
            if (stick != null && stick.enabled)
            {
                Vector2 direction = stick.ReadValue<Vector2>();
                if (direction != Vector2.zero)
                {
                    Vector2 delta = direction * (m_CursorSpeed * Time.unscaledDeltaTime);
                    Vector2 position = m_VirtualMouse.position.ReadValue() + delta;
                    m_VirtualMouse.delta.StandInSetValue(delta);
                    m_VirtualMouse.position.StandInSetValue(position);
                    if (m_CursorTransform != null)
                    {
                        m_CursorTransform.anchoredPosition = position;
                    }
                }
            }
            InputAction scroll = m_ScrollWheelAction.action;
            if (scroll != null && scroll.enabled)
            {
                Vector2 value = scroll.ReadValue<Vector2>();
                if (value != Vector2.zero)
                {
                    m_VirtualMouse.scroll.StandInSetValue(value * m_ScrollSpeed);
                }
            }
        }
    }
}

public partial class RebindActionUI : MonoBehaviour
{
    [Serializable]
    public partial class UpdateBindingUIEvent : UnityEvent<RebindActionUI, string, string, string> { }

    [Serializable]
    public partial class InteractiveRebindEvent : UnityEvent<RebindActionUI, InputActionRebindingExtensions.RebindingOperation> { }

    [SerializeField] private InputActionReference m_Action;
    [SerializeField] private string m_BindingId;
    [SerializeField] private InputBinding.DisplayStringOptions m_DisplayStringOptions;
    [SerializeField] private TMP_Text m_ActionLabel;
    [SerializeField] private TMP_Text m_BindingText;
    [SerializeField] private GameObject m_RebindOverlay;
    [SerializeField] private TMP_Text m_RebindText;
    [SerializeField] private UpdateBindingUIEvent m_UpdateBindingUIEvent = new UpdateBindingUIEvent();
    [SerializeField] private InteractiveRebindEvent m_RebindStartEvent = new InteractiveRebindEvent();
    [SerializeField] private InteractiveRebindEvent m_RebindStopEvent = new InteractiveRebindEvent();
    private InputActionRebindingExtensions.RebindingOperation m_RebindOperation;

    public InputActionReference actionReference
    {
        get => m_Action;
        set
        {
            m_Action = value;
            UpdateActionLabel();
            UpdateBindingDisplay();
        }
    }

    public string bindingId
    {
        get => m_BindingId;
        set
        {
            m_BindingId = value;
            UpdateBindingDisplay();
        }
    }

    public InputBinding.DisplayStringOptions displayStringOptions
    {
        get => m_DisplayStringOptions;
        set
        {
            m_DisplayStringOptions = value;
            UpdateBindingDisplay();
        }
    }

    public TMP_Text actionLabel
    {
        get => m_ActionLabel;
        set
        {
            m_ActionLabel = value;
            UpdateActionLabel();
        }
    }

    public TMP_Text bindingText
    {
        get => m_BindingText;
        set
        {
            m_BindingText = value;
            UpdateBindingDisplay();
        }
    }

    public TMP_Text rebindPrompt { get => m_RebindText; set => m_RebindText = value; }
    public GameObject rebindOverlay { get => m_RebindOverlay; set => m_RebindOverlay = value; }
    public UpdateBindingUIEvent updateBindingUIEvent => m_UpdateBindingUIEvent ??= new UpdateBindingUIEvent();
    public InteractiveRebindEvent startRebindEvent => m_RebindStartEvent ??= new InteractiveRebindEvent();
    public InteractiveRebindEvent stopRebindEvent => m_RebindStopEvent ??= new InteractiveRebindEvent();
    public InputActionRebindingExtensions.RebindingOperation ongoingRebind => m_RebindOperation;

    public bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
    {
        bindingIndex = -1;
        action = m_Action?.action;
        if (action == null)
        {
            return false;
        }
        if (string.IsNullOrEmpty(m_BindingId))
        {
            ReadOnlyArray<InputBinding> bindings = action.bindings;
            for (int i = 0; i < bindings.Count; i++)
            {
                if (!bindings[i].isPartOfComposite)
                {
                    bindingIndex = i;
                    return true;
                }
            }
            return false;
        }
        if (!Guid.TryParse(m_BindingId, out Guid id))
        {
            return false;
        }
        bindingIndex = action.bindings.IndexOf(b => b.id == id);
        if (bindingIndex == -1)
        {
            Debug.LogError("Cannot find binding with ID '" + id + "' on '" + action + "'");
            return false;
        }
        return true;
    }

    public void UpdateBindingDisplay()
    {
        string displayString = string.Empty;
        string deviceLayoutName = null;
        string controlPath = null;
        if (ResolveActionAndBinding(out InputAction action, out int bindingIndex))
        {
            displayString = action.GetBindingDisplayString(bindingIndex, out deviceLayoutName, out controlPath, m_DisplayStringOptions);
        }
        if (m_BindingText != null)
        {
            m_BindingText.text = displayString;
        }
        m_UpdateBindingUIEvent?.Invoke(this, displayString, deviceLayoutName, controlPath);
    }

    public void ResetToDefault()
    {
        if (!ResolveActionAndBinding(out InputAction action, out int bindingIndex))
        {
            return;
        }
        if (action.bindings[bindingIndex].isComposite)
        {
            for (int i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; i++)
            {
                action.RemoveBindingOverride(i);
            }
        }
        else
        {
            action.RemoveBindingOverride(bindingIndex);
        }
        UpdateBindingDisplay();
    }

    public void StartInteractiveRebind()
    {
        if (!ResolveActionAndBinding(out InputAction action, out int bindingIndex))
        {
            return;
        }
        if (action.bindings[bindingIndex].isComposite)
        {
            int firstPart = bindingIndex + 1;
            if (firstPart < action.bindings.Count && action.bindings[firstPart].isPartOfComposite)
            {
                PerformInteractiveRebind(action, firstPart, true);
            }
        }
        else
        {
            PerformInteractiveRebind(action, bindingIndex, false);
        }
    }

    private void PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts)
    {
        m_RebindOperation?.Cancel();
        bool wasEnabled = action.enabled;
        action.Disable();

        void CleanUp()
        {
            m_RebindOperation?.Dispose();
            m_RebindOperation = null;
            if (wasEnabled)
            {
                action.Enable();
            }
        }

        m_RebindOperation = action.PerformInteractiveRebinding(bindingIndex)
            .WithCancelingThrough("<Keyboard>/escape")
            .OnCancel(operation =>
            {
                m_RebindStopEvent?.Invoke(this, operation);
                if (m_RebindOverlay != null)
                {
                    m_RebindOverlay.SetActive(false);
                }
                UpdateBindingDisplay();
                CleanUp();
            })
            .OnComplete(operation =>
            {
                if (m_RebindOverlay != null)
                {
                    m_RebindOverlay.SetActive(false);
                }
                m_RebindStopEvent?.Invoke(this, operation);
                UpdateBindingDisplay();
                CleanUp();
                if (allCompositeParts)
                {
                    int nextBindingIndex = bindingIndex + 1;
                    if (nextBindingIndex < action.bindings.Count && action.bindings[nextBindingIndex].isPartOfComposite)
                    {
                        PerformInteractiveRebind(action, nextBindingIndex, true);
                    }
                }
            });

        string partName = action.bindings[bindingIndex].isPartOfComposite ? "Binding '" + action.bindings[bindingIndex].name + "'. " : string.Empty;
        if (m_RebindOverlay != null)
        {
            m_RebindOverlay.SetActive(true);
        }
        if (m_RebindText != null)
        {
            string expected = m_RebindOperation.expectedControlType;
            m_RebindText.text = !string.IsNullOrEmpty(expected) ? partName + "Waiting for " + expected + " input..." : partName + "Waiting for input...";
        }
        if (m_RebindOverlay == null && m_RebindText == null && m_RebindStartEvent == null && m_BindingText != null)
        {
            m_BindingText.text = "<Waiting...>";
        }
        m_RebindStartEvent?.Invoke(this, m_RebindOperation);
        m_RebindOperation.Start();
    }

    protected void OnEnable()
    {
        UpdateActionLabel();
        UpdateBindingDisplay();
    }

    protected void OnDisable()
    {
        m_RebindOperation?.Dispose();
        m_RebindOperation = null;
    }

    private void UpdateActionLabel()
    {
        if (m_ActionLabel != null)
        {
            InputAction action = m_Action?.action;
            m_ActionLabel.text = action != null ? action.name : string.Empty;
        }
    }
}
