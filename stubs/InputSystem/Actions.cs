// Stand-in for Unity Input System: InputAction (phases, callbacks, values, interactions), InputBinding, InputActionMap, InputActionAsset, InputActionReference.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    [Serializable]
    public partial struct InputBinding : IEquatable<InputBinding>
    {
        public const char Separator = ';';

        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3
        }

        [SerializeField] private string m_Name;
        [SerializeField] internal string m_Id;
        [SerializeField] private string m_Path;
        [SerializeField] private string m_Interactions;
        [SerializeField] private string m_Processors;
        [SerializeField] private string m_Groups;
        [SerializeField] private string m_Action;
        [SerializeField] private bool m_IsComposite;
        [SerializeField] private bool m_IsPartOfComposite;
        private string m_OverridePath;
        private string m_OverrideInteractions;
        private string m_OverrideProcessors;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            m_Path = path;
            m_Action = action;
            m_Groups = groups;
            m_Processors = processors;
            m_Interactions = interactions;
            m_Name = name;
            m_Id = null;
            m_IsComposite = false;
            m_IsPartOfComposite = false;
            m_OverridePath = null;
            m_OverrideInteractions = null;
            m_OverrideProcessors = null;
        }

        public string name { get => m_Name; set => m_Name = value; }
        public string path { get => m_Path; set => m_Path = value; }
        public string overridePath { get => m_OverridePath; set => m_OverridePath = value; }
        public string overrideInteractions { get => m_OverrideInteractions; set => m_OverrideInteractions = value; }
        public string overrideProcessors { get => m_OverrideProcessors; set => m_OverrideProcessors = value; }
        public string groups { get => m_Groups; set => m_Groups = value; }
        public string action { get => m_Action; set => m_Action = value; }
        public bool isComposite { get => m_IsComposite; set => m_IsComposite = value; }
        public bool isPartOfComposite { get => m_IsPartOfComposite; set => m_IsPartOfComposite = value; }
        public string effectivePath => m_OverridePath ?? m_Path;
        public string effectiveInteractions => m_OverrideInteractions ?? m_Interactions;
        public string effectiveProcessors => m_OverrideProcessors ?? m_Processors;
        public bool hasOverrides => m_OverridePath != null || m_OverrideInteractions != null || m_OverrideProcessors != null;

        public Guid id
        {
            get => string.IsNullOrEmpty(m_Id) || !Guid.TryParse(m_Id, out Guid guid) ? Guid.Empty : guid;
            set => m_Id = value.ToString();
        }

        public string GetNameOfComposite() => isComposite && !string.IsNullOrEmpty(path) ? NameAndParameters.Parse(path).name : null;

        public string ToDisplayString(DisplayStringOptions options = default, InputControl control = null) => ToDisplayString(out _, out _, options, control);

        public string ToDisplayString(out string deviceLayoutName, out string controlPath, DisplayStringOptions options = default, InputControl control = null)
        {
            // DontIncludeInteractions is never read here. Unity appends interaction display names,
            // such as a hold, unless that flag is set.
            string displayPath = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath;
            InputControlPath.HumanReadableStringOptions pathOptions = InputControlPath.HumanReadableStringOptions.None;
            if ((options & DisplayStringOptions.DontOmitDevice) == 0)
            {
                pathOptions |= InputControlPath.HumanReadableStringOptions.OmitDevice;
            }
            if ((options & DisplayStringOptions.DontUseShortDisplayNames) == 0)
            {
                pathOptions |= InputControlPath.HumanReadableStringOptions.UseShortNames;
            }
            if (isComposite)
            {
                deviceLayoutName = null;
                controlPath = null;
                // A composite always gives an empty string here. Unity builds the display string
                // of a composite from its part bindings.
                return string.Empty;
            }
            return InputControlPath.ToHumanReadableString(displayPath, out deviceLayoutName, out controlPath, pathOptions, control);
        }

        internal bool HasGroup(string group)
        {
            if (string.IsNullOrEmpty(m_Groups))
            {
                return false;
            }
            foreach (string own in m_Groups.Split(Separator))
            {
                if (string.Equals(own.Trim(), group, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Matches(InputBinding binding)
        {
            if (m_Name != null && !string.Equals(m_Name, binding.m_Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (m_Path != null && !string.Equals(m_Path, binding.m_Path, StringComparison.OrdinalIgnoreCase) && !string.Equals(m_Path, binding.effectivePath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (m_Action != null)
            {
                string own = m_Action.Contains("/") ? m_Action.Substring(m_Action.LastIndexOf('/') + 1) : m_Action;
                string other = binding.m_Action ?? string.Empty;
                other = other.Contains("/") ? other.Substring(other.LastIndexOf('/') + 1) : other;
                if (!string.Equals(own, other, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(m_Groups))
            {
                bool any = false;
                foreach (string group in m_Groups.Split(Separator))
                {
                    if (binding.HasGroup(group.Trim()))
                    {
                        any = true;
                        break;
                    }
                }
                if (!any)
                {
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(m_Id) && id != binding.id)
            {
                return false;
            }
            return true;
        }

        public bool Equals(InputBinding other)
        {
            return string.Equals(effectivePath, other.effectivePath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(effectiveInteractions, other.effectiveInteractions, StringComparison.OrdinalIgnoreCase)
                && string.Equals(effectiveProcessors, other.effectiveProcessors, StringComparison.OrdinalIgnoreCase)
                && string.Equals(groups, other.groups, StringComparison.OrdinalIgnoreCase)
                && string.Equals(action, other.action, StringComparison.OrdinalIgnoreCase)
                && string.Equals(name, other.name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => obj is InputBinding other && Equals(other);
        public override int GetHashCode() => (effectivePath ?? string.Empty).ToLowerInvariant().GetHashCode() ^ (action ?? string.Empty).GetHashCode();

        public override string ToString()
        {
            string text = (action != null ? action + ":" : string.Empty) + (isComposite ? "Composite(" + path + ")" : effectivePath);
            return string.IsNullOrEmpty(groups) ? text : text + "[" + groups + "]";
        }
    }

    [Serializable]
    public sealed partial class InputAction : ICloneable, IDisposable
    {
        internal sealed partial class InteractionState
        {
            public IInputInteraction interaction;
            public InputActionPhase phase = InputActionPhase.Waiting;
            public double startTime;
            public double timeoutStart;
            public double timeoutDeadline = -1;
        }

        public partial struct CallbackContext
        {
            internal InputAction m_Action;
            internal InputActionPhase m_Phase;
            internal InputControl m_Control;
            internal IInputInteraction m_Interaction;
            internal double m_Time;
            internal double m_StartTime;
            internal object m_Value;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
            public InputControl control => m_Control;

            public TValue ReadValue<TValue>() where TValue : struct => StandInValues.Convert<TValue>(m_Value);

            public override string ToString() => "{ action=" + m_Action + " phase=" + m_Phase + " time=" + m_Time + " control=" + m_Control + " value=" + m_Value + " interaction=" + m_Interaction + " }";
        }

        [SerializeField] private string m_Name;
        [SerializeField] private InputActionType m_Type;
        [SerializeField] private string m_ExpectedControlType;
        [SerializeField] private string m_Id;
        [SerializeField] internal string m_Processors;
        [SerializeField] internal string m_Interactions;
        [SerializeField] private bool m_InitialStateCheck;
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        internal InputActionMap m_ActionMap;

        private bool m_Enabled;
        private InputActionPhase m_Phase = InputActionPhase.Disabled;
        private object m_RawValue;
        private object m_Value;
        private InputControl m_ActiveControl;
        private double m_StartTime;
        private int m_LastPerformedFrame = -1;
        private int m_LastPressFrame = -1;
        private int m_LastReleaseFrame = -1;
        private bool m_IsPressed;
        private List<InteractionState> m_InteractionStates;
        private int m_CurrentBindingIndex = -1;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction() : this(null) { }

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            m_Interactions = interactions;
            m_Processors = processors;
            m_ExpectedControlType = expectedControlType;
            m_Id = Guid.NewGuid().ToString();
            if (binding != null)
            {
                InputBinding initial = new InputBinding(binding, name, null, null, null);
                initial.id = Guid.NewGuid();
                m_Bindings.Add(initial);
            }
        }

        public string name => m_Name;
        public InputActionType type => m_Type;
        public Guid id => Guid.TryParse(m_Id, out Guid guid) ? guid : Guid.Empty;
        public string expectedControlType { get => m_ExpectedControlType; set => m_ExpectedControlType = value; }
        public InputActionMap actionMap => m_ActionMap;
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputBinding> bindings => m_Bindings.ToArray();
        public bool enabled => m_Enabled;
        public bool inProgress => m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed;
        public bool wantsInitialStateCheck { get => m_InitialStateCheck || m_Type == InputActionType.Value; set => m_InitialStateCheck = value; }

        public ReadOnlyArray<InputControl> controls
        {
            get
            {
                List<InputControl> result = new List<InputControl>();
                foreach (InputBinding binding in m_Bindings)
                {
                    if (binding.isComposite || string.IsNullOrEmpty(binding.effectivePath))
                    {
                        continue;
                    }
                    foreach (InputControl control in InputSystem.FindControlsInternal(binding.effectivePath))
                    {
                        if (!result.Contains(control))
                        {
                            result.Add(control);
                        }
                    }
                }
                return result.ToArray();
            }
        }

        internal object CurrentRawValue => m_Value;

        internal void SetIdentity(string newName, string newId)
        {
            if (newName != null)
            {
                m_Name = newName;
            }
            if (!string.IsNullOrEmpty(newId))
            {
                m_Id = newId;
            }
        }

        public void Enable()
        {
            if (m_Enabled)
            {
                return;
            }
            m_Enabled = true;
            m_Phase = InputActionPhase.Waiting;
            InputSystem.s_EnabledActions.Add(this);
            InputSystem.NotifyActionChange(this, InputActionChange.ActionEnabled);
            // The initial state check runs at once, inside Enable. Unity defers it to the next
            // input update.
            if (m_RawValue != null && wantsInitialStateCheck && StandInValues.Magnitude(m_RawValue) > 0f)
            {
                ProcessValue(m_RawValue, m_ActiveControl, m_CurrentBindingIndex);
            }
        }

        public void Disable()
        {
            if (!m_Enabled)
            {
                return;
            }
            if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed)
            {
                Fire(InputActionPhase.Canceled, null, Time.unscaledTime);
            }
            ResetInteractions();
            m_Enabled = false;
            m_Phase = InputActionPhase.Disabled;
            m_IsPressed = false;
            InputSystem.s_EnabledActions.Remove(this);
            InputSystem.s_ActionsWithTimers.Remove(this);
            InputSystem.NotifyActionChange(this, InputActionChange.ActionDisabled);
        }

        public TValue ReadValue<TValue>() where TValue : struct => m_Enabled ? StandInValues.Convert<TValue>(m_Value) : default;

        public bool IsPressed() => m_Enabled && m_IsPressed;

        /// <summary>
        /// StandInPerform and StandInSetValue have no counterpart in Unity's InputAction. They push
        /// a value straight through ProcessValue with no control and binding index -1, so
        /// ApplyProcessors falls back to the processors of the first top-level binding.
        /// </summary>
        public void StandInPerform(object value = null)
        {
            ProcessValue(value ?? 1f, null, -1);
        }

        public void StandInSetValue(object value)
        {
            ProcessValue(value, null, -1);
        }

        internal void InvalidateResolvedState()
        {
            if (m_InteractionStates != null && m_Enabled)
            {
                ResetInteractions();
            }
            m_InteractionStates = null;
        }

        internal void OnBoundControlChanged(InputControl control)
        {
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                InputBinding binding = m_Bindings[i];
                if (binding.isPartOfComposite || !BindingPassesMask(binding))
                {
                    continue;
                }
                if (binding.isComposite)
                {
                    if (CompositeUsesControl(i, control))
                    {
                        ProcessValue(StandInComposites.Evaluate(this, i), control, i);
                        return;
                    }
                    continue;
                }
                // The first binding whose path matches takes the value and ends the search. Unity
                // compares actuation across the bound controls of Value and Button actions to pick
                // the one that drives the action.
                if (!string.IsNullOrEmpty(binding.effectivePath) && InputControlPath.Matches(binding.effectivePath, control))
                {
                    ProcessValue(control.ReadValueAsObject(), control, i);
                    return;
                }
            }
        }

        private bool BindingPassesMask(InputBinding binding)
        {
            InputBinding? mask = bindingMask ?? m_ActionMap?.bindingMask ?? m_ActionMap?.asset?.bindingMask;
            return !mask.HasValue || mask.Value.Matches(binding);
        }

        private bool CompositeUsesControl(int compositeIndex, InputControl control)
        {
            for (int j = compositeIndex + 1; j < m_Bindings.Count && m_Bindings[j].isPartOfComposite; j++)
            {
                string partPath = m_Bindings[j].effectivePath;
                if (!string.IsNullOrEmpty(partPath) && InputControlPath.Matches(partPath, control))
                {
                    return true;
                }
            }
            return false;
        }

        internal void ProcessValue(object rawValue, InputControl control, int bindingIndex)
        {
            m_RawValue = rawValue;
            m_ActiveControl = control;
            m_CurrentBindingIndex = bindingIndex;
            if (!m_Enabled)
            {
                return;
            }
            object value = ApplyProcessors(rawValue, control, bindingIndex);
            m_Value = value;
            UpdatePressed(value);
            // Phase times come from Time.unscaledTime at processing. Unity stamps callbacks with
            // the time of the input event.
            double now = Time.unscaledTime;
            List<InteractionState> states = GetInteractionStates();
            if (states.Count > 0)
            {
                foreach (InteractionState state in states.ToArray())
                {
                    InputInteractionContext context = new InputInteractionContext(this, state, now, false);
                    state.interaction.Process(ref context);
                }
                return;
            }
            float magnitude = StandInValues.Magnitude(value);
            switch (m_Type)
            {
                case InputActionType.Button:
                    // One global press point is used for every control. Unity honours a button
                    // control's own press point when it has one set.
                    float pressPoint = InputSystem.settings.defaultButtonPressPoint;
                    if (m_Phase == InputActionPhase.Waiting && magnitude >= pressPoint)
                    {
                        m_StartTime = now;
                        Fire(InputActionPhase.Started, null, now);
                        Fire(InputActionPhase.Performed, null, now);
                    }
                    else if (inProgress && magnitude < pressPoint * InputSystem.settings.buttonReleaseThreshold)
                    {
                        Fire(InputActionPhase.Canceled, null, now);
                        m_Phase = InputActionPhase.Waiting;
                    }
                    break;
                case InputActionType.Value:
                    if (magnitude > 0f)
                    {
                        if (m_Phase == InputActionPhase.Waiting)
                        {
                            m_StartTime = now;
                            Fire(InputActionPhase.Started, null, now);
                        }
                        Fire(InputActionPhase.Performed, null, now);
                        m_Phase = InputActionPhase.Started;
                    }
                    else if (inProgress)
                    {
                        Fire(InputActionPhase.Canceled, null, now);
                        m_Phase = InputActionPhase.Waiting;
                    }
                    break;
                default:
                    m_StartTime = now;
                    Fire(InputActionPhase.Performed, null, now);
                    break;
            }
        }

        private void UpdatePressed(object value)
        {
            bool pressed = StandInValues.Magnitude(value) >= InputSystem.settings.defaultButtonPressPoint;
            if (pressed && !m_IsPressed)
            {
                m_LastPressFrame = Time.frameCount;
            }
            else if (!pressed && m_IsPressed)
            {
                m_LastReleaseFrame = Time.frameCount;
            }
            m_IsPressed = pressed;
        }

        private object ApplyProcessors(object value, InputControl control, int bindingIndex)
        {
            if (value == null)
            {
                return null;
            }
            int index = bindingIndex >= 0 ? bindingIndex : FirstTopLevelBinding();
            if (index >= 0 && index < m_Bindings.Count)
            {
                value = ApplyProcessorList(m_Bindings[index].effectiveProcessors, value, control);
            }
            return ApplyProcessorList(m_Processors, value, control);
        }

        internal static object ApplyProcessorList(string processorList, object value, InputControl control)
        {
            if (string.IsNullOrEmpty(processorList))
            {
                return value;
            }
            foreach (NameAndParameters entry in NameAndParameters.ParseMultiple(processorList))
            {
                InputProcessor processor = InputProcessor.Create(entry);
                if (processor != null)
                {
                    value = processor.ProcessAsObject(value, control);
                }
            }
            return value;
        }

        private int FirstTopLevelBinding()
        {
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                if (!m_Bindings[i].isPartOfComposite)
                {
                    return i;
                }
            }
            return -1;
        }

        private List<InteractionState> GetInteractionStates()
        {
            if (m_InteractionStates != null)
            {
                return m_InteractionStates;
            }
            m_InteractionStates = new List<InteractionState>();
            List<string> seen = new List<string>();
            List<string> sources = new List<string> { m_Interactions };
            foreach (InputBinding binding in m_Bindings)
            {
                sources.Add(binding.effectiveInteractions);
            }
            foreach (string source in sources)
            {
                foreach (NameAndParameters entry in NameAndParameters.ParseMultiple(source))
                {
                    string key = entry.ToString();
                    if (seen.Contains(key))
                    {
                        continue;
                    }
                    seen.Add(key);
                    Type type = InputSystem.TryGetInteraction(entry.name);
                    if (type == null)
                    {
                        Debug.LogError("No interaction with name '" + entry.name + "' (mentioned in '" + source + "') has been registered");
                        continue;
                    }
                    IInputInteraction interaction = (IInputInteraction)Activator.CreateInstance(type);
                    entry.ApplyTo(interaction);
                    m_InteractionStates.Add(new InteractionState { interaction = interaction });
                }
            }
            return m_InteractionStates;
        }

        private void ResetInteractions()
        {
            if (m_InteractionStates == null)
            {
                return;
            }
            foreach (InteractionState state in m_InteractionStates)
            {
                state.phase = InputActionPhase.Waiting;
                state.timeoutDeadline = -1;
                state.interaction.Reset();
            }
        }

        internal void TrackTimers()
        {
            if (!InputSystem.s_ActionsWithTimers.Contains(this))
            {
                InputSystem.s_ActionsWithTimers.Add(this);
            }
        }

        internal void ProcessTimeouts(double now)
        {
            bool anyPending = false;
            if (m_InteractionStates != null && m_Enabled)
            {
                foreach (InteractionState state in m_InteractionStates.ToArray())
                {
                    if (state.timeoutDeadline >= 0 && now >= state.timeoutDeadline)
                    {
                        state.timeoutDeadline = -1;
                        InputInteractionContext context = new InputInteractionContext(this, state, now, true);
                        state.interaction.Process(ref context);
                    }
                    if (state.timeoutDeadline >= 0)
                    {
                        anyPending = true;
                    }
                }
            }
            if (!anyPending)
            {
                InputSystem.s_ActionsWithTimers.Remove(this);
            }
        }

        internal void InteractionStarted(InteractionState state, double time)
        {
            if (state.phase != InputActionPhase.Waiting)
            {
                return;
            }
            state.phase = InputActionPhase.Started;
            state.startTime = time;
            if (m_Phase == InputActionPhase.Waiting)
            {
                m_StartTime = time;
                Fire(InputActionPhase.Started, state, time);
            }
        }

        internal void InteractionPerformed(InteractionState state, double time, InputActionPhase phaseAfterPerformed)
        {
            if (state.phase == InputActionPhase.Waiting)
            {
                state.startTime = time;
                if (m_Phase == InputActionPhase.Waiting)
                {
                    m_StartTime = time;
                    Fire(InputActionPhase.Started, state, time);
                }
            }
            Fire(InputActionPhase.Performed, state, time);
            state.phase = phaseAfterPerformed;
            m_Phase = phaseAfterPerformed;
            if (phaseAfterPerformed == InputActionPhase.Waiting)
            {
                state.timeoutDeadline = -1;
                state.interaction.Reset();
            }
        }

        internal void InteractionCanceled(InteractionState state, double time)
        {
            bool wasActive = state.phase != InputActionPhase.Waiting;
            state.phase = InputActionPhase.Waiting;
            state.timeoutDeadline = -1;
            if (wasActive && inProgress)
            {
                Fire(InputActionPhase.Canceled, state, time);
                m_Phase = InputActionPhase.Waiting;
            }
            state.interaction.Reset();
        }

        private void Fire(InputActionPhase newPhase, InteractionState state, double time)
        {
            m_Phase = newPhase;
            if (newPhase == InputActionPhase.Performed)
            {
                m_LastPerformedFrame = Time.frameCount;
            }
            CallbackContext context = new CallbackContext
            {
                m_Action = this,
                m_Phase = newPhase,
                m_Control = m_ActiveControl,
                m_Interaction = state?.interaction,
                m_Time = time,
                m_StartTime = state != null ? state.startTime : m_StartTime,
                m_Value = m_Value
            };
            Action<CallbackContext> callbacks = newPhase == InputActionPhase.Started ? started : newPhase == InputActionPhase.Performed ? performed : canceled;
            callbacks?.Invoke(context);
            m_ActionMap?.RaiseActionTriggered(context);
            InputSystem.NotifyActionChange(this, newPhase == InputActionPhase.Started ? InputActionChange.ActionStarted : newPhase == InputActionPhase.Performed ? InputActionChange.ActionPerformed : InputActionChange.ActionCanceled);
        }

        public InputAction Clone()
        {
            InputAction clone = new InputAction(m_Name, m_Type, null, m_Interactions, m_Processors, m_ExpectedControlType);
            clone.m_Id = m_Id;
            clone.m_InitialStateCheck = m_InitialStateCheck;
            clone.m_Bindings.AddRange(m_Bindings);
            return clone;
        }

        object ICloneable.Clone() => Clone();

        public void Dispose() => Disable();

        public override string ToString()
        {
            string text = m_ActionMap != null ? m_ActionMap.name + "/" + m_Name : m_Name ?? "<Unnamed>";
            List<string> paths = new List<string>();
            foreach (InputBinding binding in m_Bindings)
            {
                if (!binding.isComposite && !string.IsNullOrEmpty(binding.effectivePath))
                {
                    paths.Add(binding.effectivePath);
                }
            }
            return paths.Count > 0 ? text + "[" + string.Join(",", paths) + "]" : text;
        }
    }

    internal static partial class StandInComposites
    {
        private static float PartValue(InputAction action, int index)
        {
            InputBinding part = action.m_Bindings[index];
            float best = 0f;
            foreach (InputControl control in InputSystem.FindControlsInternal(part.effectivePath))
            {
                object value = InputAction.ApplyProcessorList(part.effectiveProcessors, control.ReadValueAsObject(), control);
                best = Math.Max(best, StandInValues.Magnitude(value));
            }
            return best;
        }

        public static object Evaluate(InputAction action, int compositeIndex)
        {
            InputBinding composite = action.m_Bindings[compositeIndex];
            Dictionary<string, float> parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            for (int i = compositeIndex + 1; i < action.m_Bindings.Count && action.m_Bindings[i].isPartOfComposite; i++)
            {
                string partName = action.m_Bindings[i].name ?? string.Empty;
                float value = PartValue(action, i);
                parts[partName] = parts.TryGetValue(partName, out float existing) ? Math.Max(existing, value) : value;
            }
            float Get(string key) => parts.TryGetValue(key, out float v) ? v : 0f;
            bool Pressed(string key) => Get(key) >= InputSystem.settings.defaultButtonPressPoint;
            string compositeName = (composite.GetNameOfComposite() ?? string.Empty).ToLowerInvariant();
            switch (compositeName)
            {
                case "2dvector":
                case "dpad":
                    Vector2 vector = new Vector2((Pressed("right") ? 1f : 0f) - (Pressed("left") ? 1f : 0f), (Pressed("up") ? 1f : 0f) - (Pressed("down") ? 1f : 0f));
                    return vector.magnitude > 1f ? vector.normalized : vector;
                case "1daxis":
                case "axis":
                    return Get("positive") - Get("negative");
                case "buttonwithonemodifier":
                case "onemodifier":
                    return Pressed("modifier") ? Math.Max(Get("button"), Get("binding")) : 0f;
                case "buttonwithtwomodifiers":
                case "twomodifiers":
                    return Pressed("modifier1") && Pressed("modifier2") ? Math.Max(Get("button"), Get("binding")) : 0f;
                // Unity evaluates composites only through registered composite types. This stub
                // falls back to the largest part value for any name it does not recognise.
                default:
                    float max = 0f;
                    foreach (float value in parts.Values)
                    {
                        max = Math.Max(max, value);
                    }
                    return max;
            }
        }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
    }

    [Serializable]
    public partial struct InputControlScheme : IEquatable<InputControlScheme>
    {
        [Serializable]
        public partial struct DeviceRequirement
        {
            public string controlPath { get; set; }
            public bool isOptional { get; set; }
            public bool isOR { get; set; }
        }

        private string m_Name;
        private string m_BindingGroup;
        private DeviceRequirement[] m_DeviceRequirements;

        public InputControlScheme(string name, IEnumerable<DeviceRequirement> devices = null, string bindingGroup = null)
        {
            m_Name = name;
            m_BindingGroup = string.IsNullOrEmpty(bindingGroup) ? name : bindingGroup;
            m_DeviceRequirements = devices != null ? new List<DeviceRequirement>(devices).ToArray() : new DeviceRequirement[0];
        }

        public string name => m_Name;
        public ReadOnlyArray<DeviceRequirement> deviceRequirements => m_DeviceRequirements ?? new DeviceRequirement[0];

        public bool SupportsDevice(InputDevice device)
        {
            foreach (DeviceRequirement requirement in deviceRequirements)
            {
                if (InputControlPath.Matches(requirement.controlPath, device))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Equals(InputControlScheme other) => string.Equals(m_Name, other.m_Name, StringComparison.OrdinalIgnoreCase) && string.Equals(m_BindingGroup, other.m_BindingGroup, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is InputControlScheme other && Equals(other);
        public override int GetHashCode() => (m_Name ?? string.Empty).ToLowerInvariant().GetHashCode();
        public override string ToString() => m_Name;
    }

    [Serializable]
    public sealed partial class InputActionMap : ICloneable, IInputActionCollection2, IDisposable
    {
        [SerializeField] private string m_Name;
        [SerializeField] private string m_Id;
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;

        public event Action<InputAction.CallbackContext> actionTriggered;

        public InputActionMap() : this(null) { }

        public InputActionMap(string name = null)
        {
            m_Name = name;
            m_Id = Guid.NewGuid().ToString();
        }

        public string name => m_Name;
        public InputActionAsset asset => m_Asset;
        public Guid id => Guid.TryParse(m_Id, out Guid guid) ? guid : Guid.Empty;
        public InputBinding? bindingMask { get; set; }

        public bool enabled
        {
            get
            {
                foreach (InputAction action in m_Actions)
                {
                    if (action.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal void SetIdentity(string newName, string newId)
        {
            if (newName != null)
            {
                m_Name = newName;
            }
            if (!string.IsNullOrEmpty(newId))
            {
                m_Id = newId;
            }
        }

        internal void RaiseActionTriggered(InputAction.CallbackContext context) => actionTriggered?.Invoke(context);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
            {
                throw new ArgumentNullException(nameof(actionNameOrId));
            }
            string trimmed = actionNameOrId.Trim();
            Guid guid = Guid.Empty;
            bool isGuid = trimmed.StartsWith("{", StringComparison.Ordinal) && Guid.TryParse(trimmed.Trim('{', '}'), out guid);
            foreach (InputAction action in m_Actions)
            {
                if (isGuid ? action.id == guid : string.Equals(action.name, trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            if (!isGuid && Guid.TryParse(trimmed, out guid))
            {
                InputAction byId = FindAction(guid);
                if (byId != null)
                {
                    return byId;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in '" + this + "'", nameof(actionNameOrId));
            }
            return null;
        }

        public InputAction FindAction(Guid id) => m_Actions.Find(a => a.id == id);

        public void Enable()
        {
            bool wasEnabled = enabled;
            foreach (InputAction action in m_Actions)
            {
                action.Enable();
            }
            if (!wasEnabled)
            {
                InputSystem.NotifyActionChange(this, InputActionChange.ActionMapEnabled);
            }
        }

        public void Disable()
        {
            bool wasEnabled = enabled;
            foreach (InputAction action in m_Actions)
            {
                action.Disable();
            }
            if (wasEnabled)
            {
                InputSystem.NotifyActionChange(this, InputActionChange.ActionMapDisabled);
            }
        }

        internal InputAction AddActionInternal(InputAction action)
        {
            if (FindAction(action.name) != null)
            {
                throw new InvalidOperationException("Cannot add action with duplicate name '" + action.name + "' to set '" + name + "'");
            }
            action.m_ActionMap = this;
            m_Actions.Add(action);
            return action;
        }

        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public InputActionMap Clone()
        {
            InputActionMap clone = new InputActionMap(m_Name);
            clone.m_Id = m_Id;
            foreach (InputAction action in m_Actions)
            {
                clone.AddActionInternal(action.Clone());
            }
            return clone;
        }

        object ICloneable.Clone() => Clone();

        public void Dispose() => Disable();

        public override string ToString() => m_Asset != null ? m_Asset.name + ":" + m_Name : m_Name ?? "<Unnamed Action Map>";
    }

    public partial class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        public const string Extension = "inputactions";

        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        internal readonly List<InputControlScheme> m_ControlSchemes = new List<InputControlScheme>();
        private InputBinding? m_BindingMask;

        public ReadOnlyArray<InputActionMap> actionMaps => m_ActionMaps.ToArray();
        public ReadOnlyArray<InputControlScheme> controlSchemes => m_ControlSchemes.ToArray();
        public InputBinding? bindingMask { get => m_BindingMask; set => m_BindingMask = value; }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId == null)
            {
                throw new ArgumentNullException(nameof(nameOrId));
            }
            string trimmed = nameOrId.Trim().Trim('{', '}');
            bool isGuid = Guid.TryParse(trimmed, out Guid guid);
            foreach (InputActionMap map in m_ActionMaps)
            {
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase) || (isGuid && map.id == guid))
                {
                    return map;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + this + "'", nameof(nameOrId));
            }
            return null;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
            {
                throw new ArgumentNullException(nameof(actionNameOrId));
            }
            int slash = actionNameOrId.IndexOf('/');
            if (slash > 0)
            {
                InputActionMap map = FindActionMap(actionNameOrId.Substring(0, slash));
                InputAction inMap = map?.FindAction(actionNameOrId.Substring(slash + 1));
                if (inMap != null)
                {
                    return inMap;
                }
            }
            else
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    InputAction action = map.FindAction(actionNameOrId);
                    if (action != null)
                    {
                        return action;
                    }
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in '" + this + "'", nameof(actionNameOrId));
            }
            return null;
        }

        public void Enable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Disable();
            }
        }

        internal void AddActionMapInternal(InputActionMap map)
        {
            if (map.asset != null && map.asset != this)
            {
                throw new InvalidOperationException("Cannot add action map '" + map.name + "' to asset '" + name + "' because it already belongs to asset '" + map.asset.name + "'");
            }
            if (FindActionMap(map.name ?? string.Empty) != null && !m_ActionMaps.Contains(map))
            {
                throw new InvalidOperationException("An action map called '" + map.name + "' already exists in the asset");
            }
            if (!m_ActionMaps.Contains(map))
            {
                map.m_Asset = this;
                m_ActionMaps.Add(map);
            }
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                foreach (InputAction action in map.m_Actions)
                {
                    yield return action;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static InputActionAsset FromJson(string json)
        {
            InputActionAsset asset = new InputActionAsset();
            StandInInputJson.LoadAsset(asset, json);
            return asset;
        }

        public override string ToString() => name ?? "<Unnamed Input Actions>";
    }

    public partial class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputActionAsset m_Asset;
        [SerializeField] private string m_ActionId;
        private InputAction m_Action;

        public InputAction action
        {
            get
            {
                if (m_Action == null && m_Asset != null && !string.IsNullOrEmpty(m_ActionId))
                {
                    m_Action = m_Asset.FindAction(m_ActionId);
                }
                return m_Action;
            }
        }

        public void Set(InputAction action)
        {
            m_Action = action;
            m_Asset = action?.actionMap?.asset;
            m_ActionId = action != null ? action.id.ToString() : null;
            if (action != null)
            {
                name = (action.actionMap != null ? action.actionMap.name + "/" : string.Empty) + action.name;
            }
        }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = new InputActionReference();
            reference.Set(action);
            return reference;
        }

        public override string ToString() => m_Action != null ? m_Action.ToString() : base.ToString();
    }

    [Serializable]
    public partial struct InputActionProperty : IEquatable<InputActionProperty>
    {
        [SerializeField] private bool m_UseReference;
        [SerializeField] private InputAction m_Action;
        [SerializeField] private InputActionReference m_Reference;

        public InputAction action => m_UseReference ? m_Reference?.action : m_Action;

        public bool Equals(InputActionProperty other) => ReferenceEquals(action, other.action);
        public override bool Equals(object obj) => obj is InputActionProperty other && Equals(other);
        public override int GetHashCode() => action != null ? action.GetHashCode() : 0;
    }
}
