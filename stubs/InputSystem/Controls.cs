// Stand-in for Unity Input System: controls, devices (Mouse, Keyboard, Gamepad, Touchscreen) and their values.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public partial class InputControl
    {
        internal readonly List<InputControl> m_Children = new List<InputControl>();
        internal InputControl m_Parent;
        internal InputDevice m_Device;
        private string m_Name;
        private string m_DisplayName;
        private string m_ShortDisplayName;

        public string name => m_Name;
        public string displayName { get => m_DisplayName ?? StandInNames.Humanize(m_Name); protected set => m_DisplayName = value; }
        public string shortDisplayName { get => m_ShortDisplayName; protected set => m_ShortDisplayName = value; }
        public InputControl parent => m_Parent;
        public InputDevice device => m_Device;
        public virtual string layout => GetType().Name.EndsWith("Control", StringComparison.Ordinal) ? GetType().Name.Substring(0, GetType().Name.Length - "Control".Length) : GetType().Name;

        public string path
        {
            get
            {
                if (m_Parent == null)
                {
                    return "/" + m_Name;
                }
                return m_Parent.path + "/" + m_Name;
            }
        }

        protected InputControl() { }

        internal void Setup(string controlName, InputControl parentControl, string display = null, string shortDisplay = null)
        {
            m_Name = controlName;
            m_Parent = parentControl;
            m_DisplayName = display;
            m_ShortDisplayName = shortDisplay;
            if (parentControl != null)
            {
                m_Device = parentControl.m_Device;
                parentControl.m_Children.Add(this);
            }
        }

        protected TControl AddChild<TControl>(string controlName, string display = null, string shortDisplay = null) where TControl : InputControl, new()
        {
            TControl control = new TControl();
            control.Setup(controlName, this, display, shortDisplay);
            control.FinishSetup();
            return control;
        }

        protected virtual void FinishSetup() { }

        /// <summary>
        /// Each path segment must equal a child's name, ignoring case. Unity's TryGetChildControl
        /// also understands path patterns such as wildcards and layout tokens; this stub compares
        /// them as literal names, so they find nothing.
        /// </summary>
        public InputControl TryGetChildControl(string childPath)
        {
            if (string.IsNullOrEmpty(childPath))
            {
                return null;
            }
            InputControl current = this;
            foreach (string part in childPath.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                InputControl next = null;
                foreach (InputControl child in current.m_Children)
                {
                    if (string.Equals(child.m_Name, part, StringComparison.OrdinalIgnoreCase))
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public virtual object ReadValueAsObject() => null;

        public virtual float EvaluateMagnitude() => -1f;

        /// <summary>
        /// This stub-only helper stores the value and then at once tells ongoing rebinding
        /// operations and enabled actions. Unity instead routes state changes through its event
        /// queue and input update.
        /// </summary>
        public void StandInSetValue(object value)
        {
            WriteValue(value);
            InputSystem.NotifyControlChanged(this);
        }

        internal virtual void WriteValue(object value) { }

        internal IEnumerable<InputControl> SelfAndDescendants()
        {
            yield return this;
            foreach (InputControl child in m_Children)
            {
                foreach (InputControl descendant in child.SelfAndDescendants())
                {
                    yield return descendant;
                }
            }
        }

        public override string ToString() => layout + ":" + path;
    }

    public abstract partial class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue m_Value;
        internal TValue m_PreviousValue;

        public virtual TValue ReadValue() => m_Value;
        public override object ReadValueAsObject() => ReadValue();

        internal override void WriteValue(object value) => SetValue(StandInValues.Convert<TValue>(value));

        internal virtual void SetValue(TValue newValue)
        {
            m_PreviousValue = m_Value;
            m_Value = newValue;
            if (m_Device != null)
            {
                m_Device.MarkUpdated();
            }
        }

        public override float EvaluateMagnitude() => StandInValues.Magnitude(ReadValue());
    }

    public partial class InputDevice : InputControl
    {
        internal int m_DeviceId;
        internal bool m_Added;
        internal int m_LastUpdateFrame = -1;
        internal double m_LastUpdateTime;

        public InputDevice()
        {
            Setup(GetType().Name, null);
            m_Device = this;
        }
        public bool added => m_Added;
        public override string layout => GetType().Name;

        internal void SetName(string deviceName) => Setup(deviceName, null);

        internal void MarkUpdated()
        {
            m_LastUpdateFrame = Time.frameCount;
            m_LastUpdateTime = Time.unscaledTime;
            if (m_Added)
            {
                MakeCurrent();
            }
        }

        public virtual void MakeCurrent() { }

        protected virtual void OnAdded() { }

        protected virtual void OnRemoved() { }

        internal void NotifyAdded() => OnAdded();

        internal void NotifyRemoved() => OnRemoved();

        public override object ReadValueAsObject() => null;
    }

    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled,
        UsageChanged,
        ConfigurationChanged,
        SoftReset,
        HardReset
    }

    public partial class Pointer : InputDevice
    {
        public Vector2Control position { get; private set; }
        public Vector2Control delta { get; private set; }
        public Vector2Control radius { get; private set; }
        public AxisControl pressure { get; private set; }
        public ButtonControl press { get; private set; }

        public static Pointer current { get; internal set; }

        public Pointer()
        {
            position = AddChild<Vector2Control>("position", "Position");
            delta = AddChild<Vector2Control>("delta", "Delta");
            radius = AddChild<Vector2Control>("radius", "Radius");
            pressure = AddChild<AxisControl>("pressure", "Pressure");
            press = AddChild<ButtonControl>("press", "Press");
        }

        public override void MakeCurrent() => current = this;

        protected override void OnRemoved()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public partial class Mouse : Pointer
    {
        public Vector2Control scroll { get; private set; }
        public ButtonControl leftButton { get; private set; }
        public ButtonControl rightButton { get; private set; }
        public ButtonControl middleButton { get; private set; }
        public ButtonControl forwardButton { get; private set; }
        public ButtonControl backButton { get; private set; }
        public IntegerControl clickCount { get; private set; }

        public static new Mouse current { get; private set; }

        public Mouse()
        {
            scroll = AddChild<Vector2Control>("scroll", "Scroll");
            leftButton = AddChild<ButtonControl>("leftButton", "Left Button", "LMB");
            rightButton = AddChild<ButtonControl>("rightButton", "Right Button", "RMB");
            middleButton = AddChild<ButtonControl>("middleButton", "Middle Button", "MMB");
            forwardButton = AddChild<ButtonControl>("forwardButton", "Forward");
            backButton = AddChild<ButtonControl>("backButton", "Back");
            clickCount = AddChild<IntegerControl>("clickCount", "Click Count");
        }

        /// <summary>
        /// In this stub the new position is written straight into the position control, and bound
        /// actions are told at once. Unity's version sends a warp request to the system cursor and
        /// does not set control state directly.
        /// </summary>
        public void WarpCursorPosition(Vector2 position)
        {
            this.position.StandInSetValue(position);
        }

        public override void MakeCurrent()
        {
            base.MakeCurrent();
            current = this;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            if (current == this)
            {
                current = null;
            }
        }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected
    }

    public partial class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; private set; }

        public AnyKeyControl anyKey { get; private set; }
        public ButtonControl shiftKey { get; private set; }
        public ButtonControl ctrlKey { get; private set; }
        public ButtonControl altKey { get; private set; }

        public Keyboard()
        {
            anyKey = AddChild<AnyKeyControl>("anyKey", "Any Key");
            foreach (Key key in (Key[])Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None || key == Key.IMESelected || m_Keys.ContainsKey(key))
                {
                    continue;
                }
                string keyName = key.ToString();
                keyName = char.ToLowerInvariant(keyName[0]) + keyName.Substring(1);
                KeyControl control = AddChild<KeyControl>(keyName, StandInNames.KeyDisplayName(key));
                control.keyCode = key;
                m_Keys[key] = control;
            }
            shiftKey = AddChild<ButtonControl>("shift", "Shift");
            ctrlKey = AddChild<ButtonControl>("ctrl", "Control");
            altKey = AddChild<ButtonControl>("alt", "Alt");
        }

        public KeyControl this[Key key] => m_Keys.TryGetValue(key, out KeyControl control) ? control : throw new ArgumentOutOfRangeException(nameof(key));
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];

        internal void UpdateSyntheticKeys()
        {
            shiftKey.SetValue(Math.Max(leftShiftKey.m_Value, rightShiftKey.m_Value));
            ctrlKey.SetValue(Math.Max(leftCtrlKey.m_Value, rightCtrlKey.m_Value));
            altKey.SetValue(Math.Max(leftAltKey.m_Value, rightAltKey.m_Value));
            float any = 0f;
            foreach (KeyControl key in m_Keys.Values)
            {
                any = Math.Max(any, key.m_Value);
            }
            anyKey.SetValue(any);
        }

        public override void MakeCurrent() => current = this;

        protected override void OnRemoved()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public partial class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }

        public ButtonControl buttonSouth { get; private set; }
        public ButtonControl buttonNorth { get; private set; }
        public ButtonControl buttonEast { get; private set; }
        public ButtonControl buttonWest { get; private set; }
        public ButtonControl startButton { get; private set; }
        public ButtonControl selectButton { get; private set; }
        public ButtonControl leftShoulder { get; private set; }
        public ButtonControl rightShoulder { get; private set; }
        public ButtonControl leftTrigger { get; private set; }
        public ButtonControl rightTrigger { get; private set; }
        public ButtonControl leftStickButton { get; private set; }
        public ButtonControl rightStickButton { get; private set; }
        public StickControl leftStick { get; private set; }
        public StickControl rightStick { get; private set; }
        /// <summary>
        /// Here dpad is a plain Vector2Control, so it has only x and y children. Unity's gamepad
        /// dpad is a DpadControl with up, down, left and right buttons.
        /// </summary>
        public Vector2Control dpad { get; private set; }

        public Gamepad()
        {
            buttonSouth = AddChild<ButtonControl>("buttonSouth", "Button South");
            buttonNorth = AddChild<ButtonControl>("buttonNorth", "Button North");
            buttonEast = AddChild<ButtonControl>("buttonEast", "Button East");
            buttonWest = AddChild<ButtonControl>("buttonWest", "Button West");
            startButton = AddChild<ButtonControl>("start", "Start");
            selectButton = AddChild<ButtonControl>("select", "Select");
            leftShoulder = AddChild<ButtonControl>("leftShoulder", "Left Shoulder", "LB");
            rightShoulder = AddChild<ButtonControl>("rightShoulder", "Right Shoulder", "RB");
            leftTrigger = AddChild<ButtonControl>("leftTrigger", "Left Trigger", "LT");
            rightTrigger = AddChild<ButtonControl>("rightTrigger", "Right Trigger", "RT");
            leftStickButton = AddChild<ButtonControl>("leftStickPress", "Left Stick Press", "LSB");
            rightStickButton = AddChild<ButtonControl>("rightStickPress", "Right Stick Press", "RSB");
            leftStick = AddChild<StickControl>("leftStick", "Left Stick", "LS");
            rightStick = AddChild<StickControl>("rightStick", "Right Stick", "RS");
            dpad = AddChild<Vector2Control>("dpad", "D-Pad");
        }

        public override void MakeCurrent() => current = this;

        protected override void OnRemoved()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    public partial class Touchscreen : Pointer
    {
        public static new Touchscreen current { get; private set; }

        public TouchControl primaryTouch { get; private set; }
        public ReadOnlyArray<TouchControl> touches { get; private set; }

        public Touchscreen()
        {
            primaryTouch = AddChild<TouchControl>("primaryTouch", "Primary Touch");
            TouchControl[] all = new TouchControl[10];
            for (int i = 0; i < all.Length; i++)
            {
                all[i] = AddChild<TouchControl>("touch" + i, "Touch #" + i);
            }
            touches = all;
        }

        public override void MakeCurrent()
        {
            base.MakeCurrent();
            current = this;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            if (current == this)
            {
                current = null;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public partial class AxisControl : InputControl<float>
    {
        internal Func<float> m_Reader;
        internal Action<float> m_Writer;

        public override float ReadValue() => m_Reader != null ? m_Reader() : m_Value;

        internal override void SetValue(float newValue)
        {
            if (m_Writer != null)
            {
                m_Writer(newValue);
                return;
            }
            base.SetValue(newValue);
        }
    }

    public partial class ButtonControl : AxisControl
    {
        internal int m_PressFrame = -1;
        internal int m_ReleaseFrame = -1;

        public float pressPoint = -1f;
        public float pressPointOrDefault => pressPoint > 0f ? pressPoint : InputSystem.settings.defaultButtonPressPoint;
        public bool isPressed => IsValueConsideredPressed(ReadValue());

        public bool IsValueConsideredPressed(float value) => value >= pressPointOrDefault;

        internal override void SetValue(float newValue)
        {
            bool wasPressed = isPressed;
            base.SetValue(newValue);
            bool nowPressed = isPressed;
            if (nowPressed && !wasPressed)
            {
                m_PressFrame = Time.frameCount;
            }
            else if (!nowPressed && wasPressed)
            {
                m_ReleaseFrame = Time.frameCount;
            }
        }
    }

    public partial class KeyControl : ButtonControl
    {
        public Key keyCode { get; set; }

        internal override void SetValue(float newValue)
        {
            base.SetValue(newValue);
            if (m_Device is Keyboard keyboard)
            {
                keyboard.UpdateSyntheticKeys();
            }
        }
    }

    public partial class AnyKeyControl : ButtonControl { }

    public partial class IntegerControl : InputControl<int> { }

    public partial class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; private set; }
        public AxisControl y { get; private set; }

        protected override void FinishSetup()
        {
            x = AddChild<AxisControl>("x", "X");
            y = AddChild<AxisControl>("y", "Y");
            x.m_Reader = () => m_Value.x;
            y.m_Reader = () => m_Value.y;
            x.m_Writer = v => SetValue(new Vector2(v, m_Value.y));
            y.m_Writer = v => SetValue(new Vector2(m_Value.x, v));
        }
    }

    public partial class StickControl : Vector2Control
    {
        public ButtonControl up { get; private set; }
        public ButtonControl down { get; private set; }
        public ButtonControl left { get; private set; }
        public ButtonControl right { get; private set; }

        /// <summary>
        /// No deadzone processor is attached in this stub, so reads give the raw stick vector.
        /// Unity's stick layout applies a stick deadzone by default.
        /// </summary>
        protected override void FinishSetup()
        {
            base.FinishSetup();
            up = AddChild<ButtonControl>("up", "Up");
            down = AddChild<ButtonControl>("down", "Down");
            left = AddChild<ButtonControl>("left", "Left");
            right = AddChild<ButtonControl>("right", "Right");
            up.m_Reader = () => Math.Max(0f, m_Value.y);
            down.m_Reader = () => Math.Max(0f, -m_Value.y);
            left.m_Reader = () => Math.Max(0f, -m_Value.x);
            right.m_Reader = () => Math.Max(0f, m_Value.x);
        }
    }

    public partial class TouchControl : InputControl
    {
        public Vector2Control position { get; private set; }
        public Vector2Control delta { get; private set; }
        public ButtonControl press { get; private set; }
        public IntegerControl touchId { get; private set; }

        public TouchControl() { }

        protected override void FinishSetup()
        {
            position = AddChild<Vector2Control>("position", "Position");
            delta = AddChild<Vector2Control>("delta", "Delta");
            press = AddChild<ButtonControl>("press", "Press");
            touchId = AddChild<IntegerControl>("touchId", "Touch ID");
        }
        /// <summary>
        /// In this stub the touch's object value is its position vector and its magnitude is the
        /// press value. Unity's TouchControl is an InputControl&lt;TouchState&gt; and reads a whole
        /// TouchState.
        /// </summary>
        public override object ReadValueAsObject() => position.ReadValue();
        public override float EvaluateMagnitude() => press.ReadValue();
    }
}
