// Stand-in for Unity Input System: binding overrides (JSON round-trip), display strings, interactive rebinding, setup extensions and .inputactions JSON.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.InputSystem
{
    public static partial class InputActionRebindingExtensions
    {
        public static int GetBindingIndexForControl(this InputAction action, InputControl control)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                InputBinding binding = action.m_Bindings[i];
                if (!binding.isComposite && !string.IsNullOrEmpty(binding.effectivePath) && InputControlPath.Matches(binding.effectivePath, control))
                {
                    return i;
                }
            }
            return -1;
        }

        public static string GetBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = default, string group = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            List<string> parts = new List<string>();
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                InputBinding binding = action.m_Bindings[i];
                if (binding.isPartOfComposite)
                {
                    continue;
                }
                if (group != null && !binding.HasGroup(group))
                {
                    continue;
                }
                string text = action.GetBindingDisplayString(i, options);
                if (!string.IsNullOrEmpty(text) && !parts.Contains(text))
                {
                    parts.Add(text);
                }
            }
            return string.Join(" | ", parts);
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            return action.GetBindingDisplayString(bindingIndex, out _, out _, options);
        }

        /// <summary>
        /// Only the modifier and 1D-axis composites get a layout here. Any other composite joins
        /// its part texts with "/" in binding order, whereas the library formats each composite by
        /// its own display pattern (a 2D vector shows up/left/down/right).
        /// </summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath, InputBinding.DisplayStringOptions options = default)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (bindingIndex < 0 || bindingIndex >= action.m_Bindings.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            }
            InputBinding binding = action.m_Bindings[bindingIndex];
            if (!binding.isComposite)
            {
                return binding.ToDisplayString(out deviceLayoutName, out controlPath, options);
            }
            deviceLayoutName = null;
            controlPath = null;
            Dictionary<string, string> partTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> ordered = new List<string>();
            for (int i = bindingIndex + 1; i < action.m_Bindings.Count && action.m_Bindings[i].isPartOfComposite; i++)
            {
                string text = action.m_Bindings[i].ToDisplayString(options);
                string partName = action.m_Bindings[i].name ?? string.Empty;
                partTexts[partName] = partTexts.TryGetValue(partName, out string existing) ? existing + "|" + text : text;
                ordered.Add(text);
            }
            string composite = (binding.GetNameOfComposite() ?? string.Empty).ToLowerInvariant();
            string Part(string key) => partTexts.TryGetValue(key, out string value) ? value : string.Empty;
            switch (composite)
            {
                case "buttonwithonemodifier":
                case "onemodifier":
                    return Part("modifier") + "+" + (partTexts.ContainsKey("button") ? Part("button") : Part("binding"));
                case "buttonwithtwomodifiers":
                case "twomodifiers":
                    return Part("modifier1") + "+" + Part("modifier2") + "+" + (partTexts.ContainsKey("button") ? Part("button") : Part("binding"));
                case "1daxis":
                case "axis":
                    return Part("negative") + "/" + Part("positive");
                default:
                    return string.Join("/", ordered);
            }
        }

        public static void ApplyBindingOverride(this InputAction action, InputBinding bindingOverride)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            bool hasMask = !string.IsNullOrEmpty(bindingOverride.groups) || bindingOverride.path != null || bindingOverride.id != Guid.Empty || bindingOverride.name != null;
            InputBinding mask = new InputBinding { groups = bindingOverride.groups, path = bindingOverride.path, name = bindingOverride.name };
            if (bindingOverride.id != Guid.Empty)
            {
                mask.id = bindingOverride.id;
            }
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                InputBinding binding = action.m_Bindings[i];
                if (binding.isComposite || (hasMask && !mask.Matches(binding)))
                {
                    continue;
                }
                action.ApplyBindingOverride(i, bindingOverride);
            }
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (bindingIndex < 0 || bindingIndex >= action.m_Bindings.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            }
            InputBinding binding = action.m_Bindings[bindingIndex];
            binding.overridePath = bindingOverride.overridePath;
            binding.overrideInteractions = bindingOverride.overrideInteractions;
            binding.overrideProcessors = bindingOverride.overrideProcessors;
            action.m_Bindings[bindingIndex] = binding;
            action.InvalidateResolvedState();
        }

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            action.ApplyBindingOverride(bindingIndex, new InputBinding { overridePath = path });
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            action.ApplyBindingOverride(bindingIndex, default(InputBinding));
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                if (action.m_Bindings[i].hasOverrides)
                {
                    action.RemoveBindingOverride(i);
                }
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (InputAction action in actions)
            {
                action.RemoveAllBindingOverrides();
            }
        }

        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            List<StandInInputJson.BindingOverrideJson> list = new List<StandInInputJson.BindingOverrideJson>();
            foreach (InputAction action in actions)
            {
                StandInInputJson.CollectOverrides(action, list);
            }
            return StandInInputJson.OverridesToJson(list);
        }

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                actions.RemoveAllBindingOverrides();
            }
            List<InputAction> all = new List<InputAction>();
            foreach (InputAction action in actions)
            {
                all.Add(action);
            }
            StandInInputJson.ApplyOverrides(all, json);
        }

        /// <summary>
        /// Only the action and target binding are set here. The library's version also excludes
        /// pointer position and delta controls, and for a composite part it takes the expected
        /// control type from that part.
        /// </summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            RebindingOperation operation = new RebindingOperation().WithAction(action);
            if (bindingIndex >= 0)
            {
                operation.WithTargetBinding(bindingIndex);
            }
            return operation;
        }

        public sealed partial class RebindingOperation : IDisposable
        {
            public const float kDefaultMagnitudeThreshold = 0.2f;

            internal static readonly List<RebindingOperation> s_Ongoing = new List<RebindingOperation>();

            private InputAction m_Action;
            private InputBinding? m_BindingMask;
            private int m_TargetBindingIndex = -1;
            private string m_ExpectedLayout;
            private float m_MagnitudeThreshold = kDefaultMagnitudeThreshold;
            private float m_Timeout;
            private float m_WaitSecondsAfterMatch;
            /// <summary>
            /// No method here fills the include or exclude lists. m_BindingMask, m_Timeout,
            /// m_OnPotentialMatch, m_OnApplyBinding and m_OnGeneratePath are never set either, so
            /// the branches that read them always take their defaults, while the library has
            /// setters such as WithControlsExcluding and WithTimeout.
            /// </summary>
            private readonly List<string> m_IncludePaths = new List<string>();
            private readonly List<string> m_ExcludePaths = new List<string>();
            private readonly List<string> m_CancelPaths = new List<string>();
            private Action<RebindingOperation> m_OnComplete;
            private Action<RebindingOperation> m_OnCancel;
            private Action<RebindingOperation> m_OnPotentialMatch;
            private Action<RebindingOperation, string> m_OnApplyBinding;
            private Func<InputControl, string> m_OnGeneratePath;
            private InputControl m_SelectedControl;
            private string m_SelectedPath;
            private readonly List<InputControl> m_Candidates = new List<InputControl>();
            public string expectedControlType => m_ExpectedLayout;
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }
            public double startTime { get; private set; }

            public RebindingOperation WithAction(InputAction action)
            {
                ThrowIfStarted();
                m_Action = action;
                if (action != null && !string.IsNullOrEmpty(action.expectedControlType))
                {
                    m_ExpectedLayout = action.expectedControlType;
                }
                else if (action != null && action.type == InputActionType.Button)
                {
                    m_ExpectedLayout = "Button";
                }
                return this;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                if (bindingIndex < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(bindingIndex));
                }
                m_TargetBindingIndex = bindingIndex;
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                m_CancelPaths.Add(binding);
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            /// <summary>
            /// The seconds are stored but never read, so a match completes at once. The library
            /// keeps collecting candidates for that long and then takes the best.
            /// </summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds)
            {
                m_WaitSecondsAfterMatch = seconds;
                return this;
            }

            /// <summary>
            /// The library begins listening to input events here. Start only marks the operation
            /// started and lists it in s_Ongoing, and input reaches it only through
            /// OnControlActuated.
            /// </summary>
            public RebindingOperation Start()
            {
                if (started)
                {
                    return this;
                }
                if (m_Action == null)
                {
                    throw new InvalidOperationException("Must set action to rebind using WithAction() before starting rebind operation");
                }
                if (m_Action.enabled)
                {
                    throw new InvalidOperationException("Cannot rebind action '" + m_Action + "' while it is enabled");
                }
                started = true;
                completed = false;
                canceled = false;
                startTime = Time.unscaledTime;
                if (!s_Ongoing.Contains(this))
                {
                    s_Ongoing.Add(this);
                }
                return this;
            }

            public void Cancel()
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                canceled = true;
                s_Ongoing.Remove(this);
                m_OnCancel?.Invoke(this);
            }

            public void Complete()
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                if (m_SelectedPath != null)
                {
                    ApplySelection();
                }
                completed = true;
                s_Ongoing.Remove(this);
                m_OnComplete?.Invoke(this);
            }

            internal void OnControlActuated(InputControl control)
            {
                if (control.m_Children.Count == 0 && control.EvaluateMagnitude() >= m_MagnitudeThreshold)
                {
                    Receive(null, control);
                }
            }

            internal void CheckTimeout(double now)
            {
                if (m_Timeout > 0f && started && !completed && !canceled && now - startTime >= m_Timeout)
                {
                    Cancel();
                }
            }

            private bool PathMatches(string pattern, string path, InputControl control, bool prefix)
            {
                if (control != null)
                {
                    return prefix ? InputControlPath.MatchesPrefix(pattern, control) : InputControlPath.Matches(pattern, control);
                }
                if (string.Equals(pattern, path, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                return prefix && path.StartsWith(pattern.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase);
            }

            private void Receive(string path, InputControl control)
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                string generated = control != null ? GeneratePath(control) : path;
                if (string.IsNullOrEmpty(generated))
                {
                    return;
                }
                foreach (string cancelPath in m_CancelPaths)
                {
                    if (PathMatches(cancelPath, generated, control, false))
                    {
                        Cancel();
                        return;
                    }
                }
                foreach (string excluded in m_ExcludePaths)
                {
                    if (PathMatches(excluded, generated, control, true))
                    {
                        return;
                    }
                }
                if (m_IncludePaths.Count > 0)
                {
                    bool included = false;
                    foreach (string include in m_IncludePaths)
                    {
                        included |= PathMatches(include, generated, control, true);
                    }
                    if (!included)
                    {
                        return;
                    }
                }
                if (control != null && !string.IsNullOrEmpty(m_ExpectedLayout) && !LayoutCompatible(control, m_ExpectedLayout))
                {
                    return;
                }
                m_SelectedControl = control;
                m_SelectedPath = generated;
                m_Candidates.Clear();
                if (control != null)
                {
                    m_Candidates.Add(control);
                }
                // m_OnPotentialMatch is always null in this stub, so the first accepted control
                // always completes the operation. In the library, setting an OnPotentialMatch
                // callback leaves completion to the caller.
                m_OnPotentialMatch?.Invoke(this);
                if (!completed && !canceled)
                {
                    Complete();
                }
            }

            /// <summary>
            /// Unknown expected layouts accept any control, and known ones are checked by control
            /// class only. The library checks that the control's layout is based on the expected
            /// one.
            /// </summary>
            private static bool LayoutCompatible(InputControl control, string expected)
            {
                string lower = expected.ToLowerInvariant();
                switch (lower)
                {
                    case "button":
                    case "key":
                    case "axis":
                    case "analog":
                        return control is Controls.AxisControl;
                    case "vector2":
                    case "stick":
                    case "dpad":
                        return control is Controls.Vector2Control;
                    default:
                        return true;
                }
            }

            private string GeneratePath(InputControl control)
            {
                if (m_OnGeneratePath != null)
                {
                    string custom = m_OnGeneratePath(control);
                    if (custom != null)
                    {
                        return custom;
                    }
                }
                string relative = control.path;
                string devicePath = control.device.path;
                relative = relative.Length > devicePath.Length ? relative.Substring(devicePath.Length) : string.Empty;
                return "<" + control.device.layout + ">" + relative;
            }

            private void ApplySelection()
            {
                if (m_OnApplyBinding != null)
                {
                    m_OnApplyBinding(this, m_SelectedPath);
                    return;
                }
                if (m_TargetBindingIndex >= 0)
                {
                    m_Action.ApplyBindingOverride(m_TargetBindingIndex, m_SelectedPath);
                    return;
                }
                if (m_BindingMask.HasValue)
                {
                    InputBinding overrideBinding = m_BindingMask.Value;
                    overrideBinding.overridePath = m_SelectedPath;
                    m_Action.ApplyBindingOverride(overrideBinding);
                    return;
                }
                for (int i = 0; i < m_Action.m_Bindings.Count; i++)
                {
                    if (!m_Action.m_Bindings[i].isComposite)
                    {
                        m_Action.ApplyBindingOverride(i, m_SelectedPath);
                        return;
                    }
                }
            }

            public void Dispose()
            {
                s_Ongoing.Remove(this);
                started = false;
            }

            private void ThrowIfStarted()
            {
                if (started && !completed && !canceled)
                {
                    throw new InvalidOperationException("Operation has already been started");
                }
            }
        }
    }

    internal static partial class StandInInputJson
    {
        internal sealed partial class BindingOverrideJson
        {
            [JsonProperty("action")] public string action = string.Empty;
            [JsonProperty("id")] public string id = string.Empty;
            [JsonProperty("path")] public string path = string.Empty;
            [JsonProperty("interactions")] public string interactions = string.Empty;
            [JsonProperty("processors")] public string processors = string.Empty;
        }

        private sealed partial class OverrideListJson
        {
            [JsonProperty("bindings")] public List<BindingOverrideJson> bindings = new List<BindingOverrideJson>();
        }

        private sealed partial class ActionJson
        {
            [JsonProperty("name")] public string name;
            [JsonProperty("type")] public string type;
            [JsonProperty("id")] public string id;
            [JsonProperty("expectedControlType")] public string expectedControlType = string.Empty;
            [JsonProperty("processors")] public string processors = string.Empty;
            [JsonProperty("interactions")] public string interactions = string.Empty;
            [JsonProperty("initialStateCheck")] public bool initialStateCheck;
        }

        private sealed partial class BindingJson
        {
            [JsonProperty("name")] public string name = string.Empty;
            [JsonProperty("id")] public string id;
            [JsonProperty("path")] public string path;
            [JsonProperty("interactions")] public string interactions = string.Empty;
            [JsonProperty("processors")] public string processors = string.Empty;
            [JsonProperty("groups")] public string groups = string.Empty;
            [JsonProperty("action")] public string action;
            [JsonProperty("isComposite")] public bool isComposite;
            [JsonProperty("isPartOfComposite")] public bool isPartOfComposite;
        }

        private sealed partial class MapJson
        {
            [JsonProperty("name")] public string name;
            [JsonProperty("id")] public string id;
            [JsonProperty("actions")] public List<ActionJson> actions = new List<ActionJson>();
            [JsonProperty("bindings")] public List<BindingJson> bindings = new List<BindingJson>();
        }

        private sealed partial class DeviceJson
        {
            [JsonProperty("devicePath")] public string devicePath;
            [JsonProperty("isOptional")] public bool isOptional;
            [JsonProperty("isOR")] public bool isOR;
        }

        private sealed partial class SchemeJson
        {
            [JsonProperty("name")] public string name;
            [JsonProperty("bindingGroup")] public string bindingGroup;
            [JsonProperty("devices")] public List<DeviceJson> devices = new List<DeviceJson>();
        }

        private sealed partial class AssetJson
        {
            [JsonProperty("name")] public string name;
            [JsonProperty("maps")] public List<MapJson> maps = new List<MapJson>();
            [JsonProperty("controlSchemes")] public List<SchemeJson> controlSchemes = new List<SchemeJson>();
        }

        private static string NullIfEmpty(string text) => string.IsNullOrEmpty(text) ? null : text;

        public static void CollectOverrides(InputAction action, List<BindingOverrideJson> list)
        {
            string actionPath = action.actionMap != null ? action.actionMap.name + "/" + action.name : action.name;
            foreach (InputBinding binding in action.m_Bindings)
            {
                if (!binding.hasOverrides)
                {
                    continue;
                }
                list.Add(new BindingOverrideJson
                {
                    action = actionPath,
                    id = binding.id.ToString(),
                    path = binding.overridePath ?? string.Empty,
                    interactions = binding.overrideInteractions ?? string.Empty,
                    processors = binding.overrideProcessors ?? string.Empty
                });
            }
        }

        public static string OverridesToJson(List<BindingOverrideJson> list) => JsonConvert.SerializeObject(new OverrideListJson { bindings = list });

        public static void ApplyOverrides(List<InputAction> actions, string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            OverrideListJson parsed = JsonConvert.DeserializeObject<OverrideListJson>(json);
            if (parsed?.bindings == null)
            {
                return;
            }
            foreach (BindingOverrideJson entry in parsed.bindings)
            {
                InputBinding overrideBinding = new InputBinding
                {
                    overridePath = NullIfEmpty(entry.path),
                    overrideInteractions = NullIfEmpty(entry.interactions),
                    overrideProcessors = NullIfEmpty(entry.processors)
                };
                Guid.TryParse(entry.id ?? string.Empty, out Guid id);
                bool applied = false;
                foreach (InputAction action in actions)
                {
                    for (int i = 0; i < action.m_Bindings.Count && id != Guid.Empty; i++)
                    {
                        if (action.m_Bindings[i].id == id)
                        {
                            action.ApplyBindingOverride(i, overrideBinding);
                            applied = true;
                        }
                    }
                }
                if (applied || string.IsNullOrEmpty(entry.action))
                {
                    continue;
                }
                foreach (InputAction action in actions)
                {
                    string actionPath = action.actionMap != null ? action.actionMap.name + "/" + action.name : action.name;
                    if (string.Equals(actionPath, entry.action, StringComparison.OrdinalIgnoreCase) || string.Equals(action.name, entry.action, StringComparison.OrdinalIgnoreCase))
                    {
                        action.ApplyBindingOverride(overrideBinding);
                        break;
                    }
                }
            }
        }

        private static InputActionMap MapFromDto(MapJson dto)
        {
            InputActionMap map = new InputActionMap(dto.name);
            map.SetIdentity(null, dto.id);
            foreach (ActionJson actionDto in dto.actions ?? new List<ActionJson>())
            {
                InputActionType type = Enum.TryParse(actionDto.type, true, out InputActionType parsed) ? parsed : InputActionType.Value;
                InputAction action = new InputAction(actionDto.name, type, null, NullIfEmpty(actionDto.interactions), NullIfEmpty(actionDto.processors), NullIfEmpty(actionDto.expectedControlType));
                action.SetIdentity(null, actionDto.id);
                action.wantsInitialStateCheck = actionDto.initialStateCheck;
                map.AddActionInternal(action);
            }
            foreach (BindingJson bindingDto in dto.bindings ?? new List<BindingJson>())
            {
                string actionName = bindingDto.action ?? string.Empty;
                int slash = actionName.LastIndexOf('/');
                if (slash >= 0)
                {
                    actionName = actionName.Substring(slash + 1);
                }
                InputAction action = map.FindAction(actionName);
                if (action == null)
                {
                    continue;
                }
                InputBinding binding = new InputBinding(bindingDto.path, action.name, NullIfEmpty(bindingDto.groups), NullIfEmpty(bindingDto.processors), NullIfEmpty(bindingDto.interactions), NullIfEmpty(bindingDto.name))
                {
                    isComposite = bindingDto.isComposite,
                    isPartOfComposite = bindingDto.isPartOfComposite
                };
                binding.m_Id = string.IsNullOrEmpty(bindingDto.id) ? Guid.NewGuid().ToString() : bindingDto.id;
                action.m_Bindings.Add(binding);
            }
            return map;
        }

        public static void LoadAsset(InputActionAsset asset, string json)
        {
            AssetJson dto = JsonConvert.DeserializeObject<AssetJson>(json) ?? new AssetJson();
            if (!string.IsNullOrEmpty(dto.name))
            {
                asset.name = dto.name;
            }
            foreach (MapJson mapDto in dto.maps ?? new List<MapJson>())
            {
                asset.AddActionMapInternal(MapFromDto(mapDto));
            }
            foreach (SchemeJson schemeDto in dto.controlSchemes ?? new List<SchemeJson>())
            {
                List<InputControlScheme.DeviceRequirement> requirements = new List<InputControlScheme.DeviceRequirement>();
                foreach (DeviceJson device in schemeDto.devices ?? new List<DeviceJson>())
                {
                    requirements.Add(new InputControlScheme.DeviceRequirement { controlPath = device.devicePath, isOptional = device.isOptional, isOR = device.isOR });
                }
                asset.m_ControlSchemes.Add(new InputControlScheme(schemeDto.name, requirements, schemeDto.bindingGroup));
            }
        }
    }
}
