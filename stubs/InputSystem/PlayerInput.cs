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
    public partial class PlayerInput : MonoBehaviour
    {
        private static readonly List<PlayerInput> s_AllActivePlayers = new List<PlayerInput>();

        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private string m_DefaultControlScheme;
        [SerializeField] private string m_DefaultActionMap;
        [SerializeField] private bool m_NeverAutoSwitchControlSchemes;
        private string m_CurrentControlScheme;
        private InputActionMap m_CurrentActionMap;
        private InputUser m_User;
        private bool m_InputActive;
        private bool m_Subscribed;
        private Action<InputAction.CallbackContext> m_ActionTriggered;

        public Camera camera { get; set; }
        public InputUser user => m_User;
        public string currentControlScheme => m_CurrentControlScheme ?? m_DefaultControlScheme;

        public event Action<InputAction.CallbackContext> onActionTriggered
        {
            add => m_ActionTriggered += value;
            remove => m_ActionTriggered -= value;
        }

        public event Action<PlayerInput> onControlsChanged;

        private void OnEnable()
        {
            if (!s_AllActivePlayers.Contains(this))
            {
                s_AllActivePlayers.Add(this);
            }
            // Unlike the library, which pairs devices and picks a control scheme when the
            // component is enabled, this stub starts with a user that has no devices. A device is
            // paired only later, when an action triggers from it.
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

        /// <summary>
        /// The library unpairs the devices and removes the user when the component is disabled.
        /// Here the user and its paired devices are kept for the next OnEnable.
        /// </summary>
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

        /// <summary>
        /// Control schemes switch only from this handler. The first scheme in asset order that
        /// supports the triggering device becomes current, and that device is added to the user
        /// alongside any already paired. The library instead switches on activity from unpaired
        /// devices and replaces the user's devices.
        /// </summary>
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
            // Listeners get every triggered action of the asset, because this stub has no
            // notification behavior setting to filter by.
            m_ActionTriggered?.Invoke(context);
        }

        /// <summary>
        /// With no current or default map, the library enables nothing, while this stub enables
        /// every map in the asset. DeactivateInput mirrors this by disabling the whole asset.
        /// </summary>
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
        }

        private static readonly List<UserData> s_Users = new List<UserData>();
        private static uint s_NextId = 1;
        private readonly uint m_Id;

        private InputUser(uint id)
        {
            m_Id = id;
        }

        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        private UserData Data
        {
            get
            {
                uint ownId = m_Id;
                return s_Users.Find(u => u.id == ownId);
            }
        }

        public bool valid => m_Id != InvalidId && Data != null;
        public int index
        {
            get
            {
                uint ownId = m_Id;
                return s_Users.FindIndex(u => u.id == ownId);
            }
        }
        public ReadOnlyArray<InputDevice> pairedDevices => Data != null ? Data.devices.ToArray() : new InputDevice[0];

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

        /// <summary>
        /// Only stores the actions. The library also restricts them to the user's paired devices,
        /// which this stub never does.
        /// </summary>
        public void AssociateActionsWithUser(IInputActionCollection actions)
        {
            UserData data = Data ?? throw new InvalidOperationException("User is not valid");
            data.actions = actions;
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

        public bool Equals(InputUser other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is InputUser other && Equals(other);
        public override int GetHashCode() => (int)m_Id;
        public override string ToString() => valid ? "User #" + index : "<Invalid>";
    }
}

namespace UnityEngine.InputSystem.UI
{
    public partial class VirtualMouseInput : MonoBehaviour
    {
        [SerializeField] private RectTransform m_CursorTransform;
        [SerializeField] private float m_CursorSpeed = 400f;
        [SerializeField] private float m_ScrollSpeed = 45f;
        [SerializeField] private InputActionProperty m_StickAction;
        [SerializeField] private InputActionProperty m_LeftButtonAction;
        [SerializeField] private InputActionProperty m_MiddleButtonAction;
        [SerializeField] private InputActionProperty m_RightButtonAction;
        [SerializeField] private InputActionProperty m_ScrollWheelAction;
        private Mouse m_VirtualMouse;
        public Mouse virtualMouse => m_VirtualMouse;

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
                    // The new position is not clamped, unlike the library's component, which keeps
                    // the cursor within the screen bounds.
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
    public InteractiveRebindEvent stopRebindEvent => m_RebindStopEvent ??= new InteractiveRebindEvent();

    /// <summary>
    /// With no binding id, the sample returns false. This stub instead falls back to the first
    /// binding that is not part of a composite, which may be a composite head.
    /// </summary>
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
