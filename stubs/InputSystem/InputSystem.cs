// Stand-in for Unity Input System: the InputSystem registry (devices, interactions, processors, timers), settings and control paths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.Processors;

namespace UnityEngine.InputSystem
{
    public partial class InputSettings : ScriptableObject
    {
        public enum UpdateMode
        {
            ProcessEventsInDynamicUpdate = 1,
            ProcessEventsInFixedUpdate,
            ProcessEventsManually
        }

        public UpdateMode updateMode { get; set; } = UpdateMode.ProcessEventsInDynamicUpdate;
        public float defaultButtonPressPoint { get; set; } = 0.5f;
        public float buttonReleaseThreshold { get; set; } = 0.75f;
        public float defaultDeadzoneMin { get; set; } = 0.125f;
        public float defaultDeadzoneMax { get; set; } = 0.925f;
        public float defaultTapTime { get; set; } = 0.2f;
        public float defaultSlowTapTime { get; set; } = 0.5f;
        public float defaultHoldTime { get; set; } = 0.4f;
        public float tapRadius { get; set; } = 5f;
        public float multiTapDelayTime { get; set; } = 0.75f;
        public bool compensateForScreenOrientation { get; set; } = true;
    }

    public enum InputActionChange
    {
        ActionEnabled,
        ActionDisabled,
        ActionMapEnabled,
        ActionMapDisabled,
        ActionStarted,
        ActionPerformed,
        ActionCanceled,
        BoundControlsAboutToChange,
        BoundControlsChanged
    }

    public static partial class InputSystem
    {
        private static InputSettings s_Settings;
        private static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        private static readonly Dictionary<string, Type> s_Interactions = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "Hold", typeof(HoldInteraction) },
            { "Tap", typeof(TapInteraction) },
            { "SlowTap", typeof(SlowTapInteraction) },
            { "MultiTap", typeof(MultiTapInteraction) },
            { "Press", typeof(PressInteraction) }
        };
        private static readonly Dictionary<string, Type> s_Processors = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "Scale", typeof(ScaleProcessor) },
            { "ScaleVector2", typeof(ScaleVector2Processor) },
            { "Invert", typeof(InvertProcessor) },
            { "InvertVector2", typeof(InvertVector2Processor) },
            { "Clamp", typeof(ClampProcessor) },
            { "Normalize", typeof(NormalizeProcessor) },
            { "NormalizeVector2", typeof(NormalizeVector2Processor) },
            { "AxisDeadzone", typeof(AxisDeadzoneProcessor) },
            { "StickDeadzone", typeof(StickDeadzoneProcessor) }
        };
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
        internal static readonly List<InputAction> s_ActionsWithTimers = new List<InputAction>();
        private static int s_NextDeviceId = 1;

        public static InputSettings settings
        {
            get => s_Settings ??= new InputSettings();
            set => s_Settings = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
        public static event Action<object, InputActionChange> onActionChange;

        public static void RegisterInteraction<T>(string name = null) => RegisterInteraction(typeof(T), name);

        public static void RegisterInteraction(Type type, string name = null)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (!typeof(IInputInteraction).IsAssignableFrom(type))
            {
                throw new ArgumentException("Interaction type '" + type.Name + "' must implement IInputInteraction", nameof(type));
            }
            s_Interactions[name ?? TrimSuffix(type.Name, "Interaction")] = type;
        }

        public static void RegisterProcessor<T>(string name = null) => RegisterProcessor(typeof(T), name);

        public static void RegisterProcessor(Type type, string name = null)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (!typeof(InputProcessor).IsAssignableFrom(type))
            {
                throw new ArgumentException("Processor type '" + type.Name + "' must derive from InputProcessor", nameof(type));
            }
            s_Processors[name ?? TrimSuffix(type.Name, "Processor")] = type;
        }

        public static Type TryGetInteraction(string name) => name != null && s_Interactions.TryGetValue(name, out Type type) ? type : null;
        public static Type TryGetProcessor(string name) => name != null && s_Processors.TryGetValue(name, out Type type) ? type : null;

        private static string TrimSuffix(string text, string suffix)
        {
            return text.Length > suffix.Length && text.EndsWith(suffix, StringComparison.Ordinal) ? text.Substring(0, text.Length - suffix.Length) : text;
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            TDevice device = new TDevice();
            if (name != null)
            {
                device.SetName(name);
            }
            AddDevice(device);
            return device;
        }

        public static void AddDevice(InputDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            if (device.m_Added)
            {
                return;
            }
            string baseName = device.name;
            string uniqueName = baseName;
            for (int i = 1; s_Devices.Exists(d => string.Equals(d.name, uniqueName, StringComparison.OrdinalIgnoreCase)); i++)
            {
                uniqueName = baseName + i;
            }
            if (uniqueName != baseName)
            {
                device.SetName(uniqueName);
            }
            device.m_DeviceId = s_NextDeviceId++;
            device.m_Added = true;
            s_Devices.Add(device);
            device.MakeCurrent();
            device.NotifyAdded();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !s_Devices.Remove(device))
            {
                return;
            }
            device.m_Added = false;
            device.NotifyRemoved();
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        internal static List<InputControl> FindControlsInternal(string path)
        {
            List<InputControl> result = new List<InputControl>();
            if (string.IsNullOrEmpty(path))
            {
                return result;
            }
            foreach (InputDevice device in s_Devices)
            {
                foreach (InputControl control in device.SelfAndDescendants())
                {
                    if (InputControlPath.Matches(path, control))
                    {
                        result.Add(control);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This stub processes no input events here, since control values change only through
        /// StandInSetValue. Update only checks rebinding timeouts and action timers against the
        /// unscaled time.
        /// </summary>
        public static void Update()
        {
            foreach (InputActionRebindingExtensions.RebindingOperation operation in InputActionRebindingExtensions.RebindingOperation.s_Ongoing.ToArray())
            {
                operation.CheckTimeout(Time.unscaledTime);
            }
            foreach (InputAction action in s_ActionsWithTimers.ToArray())
            {
                action.ProcessTimeouts(Time.unscaledTime);
            }
        }

        /// <summary>
        /// This stub-only helper disposes ongoing rebinds, disables enabled actions, clears timers
        /// and removes every device, raising a Removed event for each. Settings go back to defaults
        /// on the next read. Device ids and cached prototypes keep their state.
        /// </summary>
        public static void StandInReset()
        {
            foreach (InputActionRebindingExtensions.RebindingOperation operation in InputActionRebindingExtensions.RebindingOperation.s_Ongoing.ToArray())
            {
                operation.Dispose();
            }
            foreach (InputAction action in s_EnabledActions.ToArray())
            {
                action.Disable();
            }
            s_ActionsWithTimers.Clear();
            foreach (InputDevice device in s_Devices.ToArray())
            {
                RemoveDevice(device);
            }
            s_Settings = null;
        }

        internal static void NotifyActionChange(object actionOrMap, InputActionChange change) => onActionChange?.Invoke(actionOrMap, change);

        internal static void NotifyControlChanged(InputControl control)
        {
            foreach (InputActionRebindingExtensions.RebindingOperation operation in InputActionRebindingExtensions.RebindingOperation.s_Ongoing.ToArray())
            {
                operation.OnControlActuated(control);
            }
            if (control.m_Device is Keyboard)
            {
                NotifyControlChangedSingle(control.m_Device.TryGetChildControl("shift"));
                NotifyControlChangedSingle(control.m_Device.TryGetChildControl("ctrl"));
                NotifyControlChangedSingle(control.m_Device.TryGetChildControl("alt"));
                NotifyControlChangedSingle(control.m_Device.TryGetChildControl("anyKey"));
            }
            for (InputControl current = control; current != null && !(current is InputDevice); current = current.m_Parent)
            {
                NotifyControlChangedSingle(current);
            }
            foreach (InputControl child in control.m_Children)
            {
                NotifyControlChangedSingle(child);
            }
        }

        private static void NotifyControlChangedSingle(InputControl control)
        {
            if (control == null)
            {
                return;
            }
            foreach (InputAction action in s_EnabledActions.ToArray())
            {
                action.OnBoundControlChanged(control);
            }
        }
    }

    internal static partial class StandInValues
    {
        public static TValue Convert<TValue>(object value)
        {
            if (value is TValue typed)
            {
                return typed;
            }
            if (value == null)
            {
                return default;
            }
            object converted = ConvertTo(value, typeof(TValue));
            if (converted == null)
            {
                throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from value of type '" + value.GetType().Name + "'");
            }
            return (TValue)converted;
        }

        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(object))
            {
                return value;
            }
            if (IsScalar(value))
            {
                double number = System.Convert.ToDouble(value is bool b ? (b ? 1.0 : 0.0) : value, CultureInfo.InvariantCulture);
                if (type == typeof(float))
                {
                    return (float)number;
                }
                if (type == typeof(double))
                {
                    return number;
                }
                if (type == typeof(int))
                {
                    return (int)Math.Round(number);
                }
                if (type == typeof(bool))
                {
                    return number >= InputSystem.settings.defaultButtonPressPoint;
                }
                return null;
            }
            if (value is Vector2 v2 && type == typeof(Vector3))
            {
                return new Vector3(v2.x, v2.y, 0f);
            }
            if (value is Vector3 v3 && type == typeof(Vector2))
            {
                return new Vector2(v3.x, v3.y);
            }
            return null;
        }

        public static bool IsScalar(object value) => value is float || value is double || value is int || value is long || value is bool || value is short || value is byte;

        public static float Magnitude(object value)
        {
            switch (value)
            {
                case null:
                    return 0f;
                case float f:
                    return Math.Abs(f);
                case double d:
                    return (float)Math.Abs(d);
                case int i:
                    return Math.Abs(i);
                case bool b:
                    return b ? 1f : 0f;
                case Vector2 v2:
                    return v2.magnitude;
                case Vector3 v3:
                    return v3.magnitude;
                default:
                    return IsScalar(value) ? (float)Math.Abs(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)) : 1f;
            }
        }
    }

    internal static partial class StandInNames
    {
        public static string Humanize(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i == 0)
                {
                    builder.Append(char.ToUpperInvariant(c));
                    continue;
                }
                bool boundary = char.IsUpper(c) && !char.IsUpper(name[i - 1]);
                if (boundary)
                {
                    builder.Append(' ');
                }
                builder.Append(c);
            }
            return builder.ToString();
        }

        public static string KeyDisplayName(Key key)
        {
            switch (key)
            {
                case Key.Backquote: return "`";
                case Key.Quote: return "'";
                case Key.Semicolon: return ";";
                case Key.Comma: return ",";
                case Key.Period: return ".";
                case Key.Slash: return "/";
                case Key.Backslash: return "\\";
                case Key.LeftBracket: return "[";
                case Key.RightBracket: return "]";
                case Key.Minus: return "-";
                case Key.Equals: return "=";
                case Key.LeftCtrl: return "Left Control";
                case Key.RightCtrl: return "Right Control";
                case Key.LeftMeta: return "Left System";
                case Key.RightMeta: return "Right System";
                case Key.NumpadDivide: return "Numpad /";
                case Key.NumpadMultiply: return "Numpad *";
                case Key.NumpadPlus: return "Numpad +";
                case Key.NumpadMinus: return "Numpad -";
                case Key.NumpadPeriod: return "Numpad .";
                case Key.NumpadEquals: return "Numpad =";
            }
            string text = key.ToString();
            if (text.StartsWith("Digit", StringComparison.Ordinal))
            {
                return text.Substring(5);
            }
            if (text.StartsWith("Numpad", StringComparison.Ordinal) && text.Length == 7 && char.IsDigit(text[6]))
            {
                return "Numpad " + text[6];
            }
            return Humanize(text);
        }
    }

    public static partial class InputControlPath
    {
        public const string Wildcard = "*";
        public const string DoubleWildcard = "**";
        public const char Separator = '/';

        [Flags]
        public enum HumanReadableStringOptions
        {
            None = 0,
            OmitDevice = 1 << 1,
            UseShortNames = 1 << 2
        }

        private static readonly Dictionary<string, InputDevice> s_Prototypes = new Dictionary<string, InputDevice>(StringComparer.OrdinalIgnoreCase);

        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
        {
            return ToHumanReadableString(path, out _, out _, options, control);
        }

        public static string ToHumanReadableString(string path, out string deviceLayoutName, out string controlPath, HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
        {
            deviceLayoutName = null;
            controlPath = null;
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string[] parts = SplitPath(path);
            string deviceText = parts[0];
            InputDevice prototype = null;
            if (deviceText.StartsWith("<", StringComparison.Ordinal))
            {
                int close = deviceText.IndexOf('>');
                deviceLayoutName = close > 1 ? deviceText.Substring(1, close - 1) : deviceText.Trim('<', '>');
                deviceText = deviceLayoutName;
                prototype = GetPrototype(deviceLayoutName);
            }
            else if (deviceText == Wildcard)
            {
                deviceText = "Any";
            }
            string[] controlParts = new string[parts.Length - 1];
            Array.Copy(parts, 1, controlParts, 0, controlParts.Length);
            controlPath = string.Join("/", controlParts);
            bool shortNames = (options & HumanReadableStringOptions.UseShortNames) != 0;
            string controlText;
            InputControl resolved = control ?? (prototype != null ? prototype.TryGetChildControl(StripDisplayNameSyntax(controlPath)) : null);
            if (resolved != null && controlParts.Length > 0 && !controlPath.Contains(Wildcard))
            {
                controlText = shortNames && !string.IsNullOrEmpty(resolved.shortDisplayName) ? resolved.shortDisplayName : HumanPathOf(resolved, controlParts.Length);
            }
            else
            {
                List<string> names = new List<string>();
                foreach (string part in controlParts)
                {
                    names.Add(HumanPart(part));
                }
                controlText = string.Join("/", names);
            }
            if (controlParts.Length == 0)
            {
                return deviceText;
            }
            if ((options & HumanReadableStringOptions.OmitDevice) != 0)
            {
                return controlText;
            }
            return controlText + " [" + deviceText + "]";
        }

        private static string HumanPathOf(InputControl control, int depth)
        {
            List<string> names = new List<string>();
            InputControl current = control;
            for (int i = 0; i < depth && current != null && !(current is InputDevice); i++)
            {
                names.Insert(0, current.displayName);
                current = current.parent;
            }
            return string.Join("/", names);
        }

        private static string HumanPart(string part)
        {
            if (part.StartsWith("#(", StringComparison.Ordinal) && part.EndsWith(")", StringComparison.Ordinal))
            {
                return part.Substring(2, part.Length - 3);
            }
            if (part.StartsWith("{", StringComparison.Ordinal) && part.EndsWith("}", StringComparison.Ordinal))
            {
                return StandInNames.Humanize(part.Substring(1, part.Length - 2));
            }
            return part == Wildcard ? "Any" : StandInNames.Humanize(part);
        }

        private static string StripDisplayNameSyntax(string controlPath) => controlPath.Contains("#(") || controlPath.Contains("{") ? null : controlPath;

        /// <summary>
        /// Only the layouts listed below resolve. Any other layout caches and returns null, so the
        /// readable text falls back to humanized path parts. Unity looks controls up in its
        /// registered layouts instead.
        /// </summary>
        private static InputDevice GetPrototype(string layout)
        {
            if (s_Prototypes.TryGetValue(layout, out InputDevice device))
            {
                return device;
            }
            switch (layout.ToLowerInvariant())
            {
                case "keyboard": device = new Keyboard(); break;
                case "mouse": device = new Mouse(); break;
                case "pointer": device = new Pointer(); break;
                case "touchscreen": device = new Touchscreen(); break;
                case "gamepad":
                case "xinputcontroller":
                case "dualshockgamepad":
                    device = new Gamepad(); break;
            }
            s_Prototypes[layout] = device;
            return device;
        }

        internal static string[] SplitPath(string path)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            foreach (char c in path)
            {
                if (c == '(' || c == '<' || c == '{')
                {
                    depth++;
                }
                else if (c == ')' || c == '>' || c == '}')
                {
                    depth--;
                }
                if (c == Separator && depth <= 0)
                {
                    if (current.Length > 0)
                    {
                        parts.Add(current.ToString());
                    }
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0)
            {
                parts.Add(current.ToString());
            }
            if (parts.Count == 0)
            {
                parts.Add(string.Empty);
            }
            return parts.ToArray();
        }

        internal static bool DeviceHasLayout(InputDevice device, string layout)
        {
            if (device == null || string.IsNullOrEmpty(layout))
            {
                return false;
            }
            for (Type type = device.GetType(); type != null && type != typeof(InputControl); type = type.BaseType)
            {
                if (string.Equals(type.Name, layout, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            // In this stub any Gamepad matches the XInputController and DualShockGamepad layouts.
            // In Unity those layouts match only devices built from them.
            if (device is Gamepad && (string.Equals(layout, "XInputController", StringComparison.OrdinalIgnoreCase) || string.Equals(layout, "DualShockGamepad", StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
            return false;
        }

        private static bool DeviceComponentMatches(string component, InputDevice device)
        {
            if (component == Wildcard)
            {
                return true;
            }
            if (component.StartsWith("<", StringComparison.Ordinal))
            {
                int close = component.IndexOf('>');
                string layout = close > 1 ? component.Substring(1, close - 1) : component.Trim('<', '>');
                return DeviceHasLayout(device, layout);
            }
            return string.Equals(component, device.name, StringComparison.OrdinalIgnoreCase);
        }

        private static bool ControlComponentMatches(string component, InputControl control)
        {
            if (component == Wildcard)
            {
                return true;
            }
            if (component.StartsWith("#(", StringComparison.Ordinal))
            {
                return string.Equals(component.Substring(2, component.Length - 3), control.displayName, StringComparison.OrdinalIgnoreCase);
            }
            if (component.StartsWith("<", StringComparison.Ordinal))
            {
                return string.Equals(component.Trim('<', '>'), control.layout, StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(component, control.name, StringComparison.OrdinalIgnoreCase);
        }

        private static List<InputControl> Chain(InputControl control)
        {
            List<InputControl> chain = new List<InputControl>();
            for (InputControl current = control; current != null; current = current.parent)
            {
                chain.Insert(0, current);
            }
            return chain;
        }

        public static bool Matches(string expected, InputControl control) => Match(expected, control, false);

        public static bool MatchesPrefix(string expected, InputControl control) => Match(expected, control, true);

        private static bool Match(string expected, InputControl control, bool prefix)
        {
            if (string.IsNullOrEmpty(expected) || control == null || control.device == null)
            {
                return false;
            }
            string[] parts = SplitPath(expected);
            List<InputControl> chain = Chain(control);
            if (!DeviceComponentMatches(parts[0], control.device))
            {
                return false;
            }
            if (prefix ? parts.Length > chain.Count : parts.Length != chain.Count)
            {
                return false;
            }
            for (int i = 1; i < parts.Length; i++)
            {
                if (!ControlComponentMatches(parts[i], chain[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
