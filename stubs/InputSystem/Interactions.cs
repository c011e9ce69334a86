// Stand-in for Unity Input System: interactions (context, Hold/Tap/SlowTap/MultiTap/Press) and processors.
using System;

namespace UnityEngine.InputSystem
{
    public interface IInputInteraction
    {
        void Process(ref InputInteractionContext context);
        void Reset();
    }

    public partial struct InputInteractionContext
    {
        internal readonly InputAction m_Action;
        internal readonly InputAction.InteractionState m_State;
        internal readonly double m_Time;
        internal readonly bool m_TimerHasExpired;

        internal InputInteractionContext(InputAction action, InputAction.InteractionState state, double time, bool timerHasExpired)
        {
            m_Action = action;
            m_State = state;
            m_Time = time;
            m_TimerHasExpired = timerHasExpired;
        }
        public InputActionPhase phase => m_State.phase;
        public double time => m_Time;
        public double startTime => m_State.startTime;
        public bool timerHasExpired => m_TimerHasExpired;
        public bool isWaiting => m_State.phase == InputActionPhase.Waiting;
        public bool isStarted => m_State.phase == InputActionPhase.Started;

        public float ComputeMagnitude() => StandInValues.Magnitude(m_Action.CurrentRawValue);

        public bool ControlIsActuated(float threshold = 0f)
        {
            float magnitude = ComputeMagnitude();
            return threshold <= 0f ? magnitude > 0f : magnitude >= threshold;
        }

        public void Started() => m_Action.InteractionStarted(m_State, m_Time);
        public void Performed() => m_Action.InteractionPerformed(m_State, m_Time, InputActionPhase.Waiting);
        public void PerformedAndStayPerformed() => m_Action.InteractionPerformed(m_State, m_Time, InputActionPhase.Performed);
        public void Canceled() => m_Action.InteractionCanceled(m_State, m_Time);

        public void SetTimeout(float seconds)
        {
            m_State.timeoutStart = m_Time;
            m_State.timeoutDeadline = m_Time + seconds;
            m_Action.TrackTimers();
        }
    }

    public abstract partial class InputProcessor
    {
        public abstract object ProcessAsObject(object value, InputControl control);

        internal static InputProcessor Create(Utilities.NameAndParameters nameAndParameters)
        {
            Type type = InputSystem.TryGetProcessor(nameAndParameters.name);
            if (type == null)
            {
                return null;
            }
            InputProcessor processor = (InputProcessor)Activator.CreateInstance(type);
            nameAndParameters.ApplyTo(processor);
            return processor;
        }
    }

    public abstract partial class InputProcessor<TValue> : InputProcessor where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);

        public override object ProcessAsObject(object value, InputControl control)
        {
            // A value that is not already TValue is first passed through StandInValues.ConvertTo,
            // and if that still does not give a TValue the input comes back unchanged without
            // running Process; Unity instead throws ArgumentNullException for a null value and
            // ArgumentException for a value of the wrong type.
            if (value is TValue typed)
            {
                return Process(typed, control);
            }
            object converted = StandInValues.ConvertTo(value, typeof(TValue));
            return converted is TValue convertedTyped ? Process(convertedTyped, control) : value;
        }
    }
}

namespace UnityEngine.InputSystem.Processors
{
    public partial class ScaleProcessor : InputProcessor<float>
    {
        public float factor = 1f;
        public override float Process(float value, InputControl control) => value * factor;
    }

    public partial class ScaleVector2Processor : InputProcessor<Vector2>
    {
        public float x = 1f;
        public float y = 1f;
        public override Vector2 Process(Vector2 value, InputControl control) => new Vector2(value.x * x, value.y * y);
    }

    public partial class InvertProcessor : InputProcessor<float>
    {
        public override float Process(float value, InputControl control) => -value;
    }

    public partial class InvertVector2Processor : InputProcessor<Vector2>
    {
        public bool invertX = true;
        public bool invertY = true;
        public override Vector2 Process(Vector2 value, InputControl control) => new Vector2(invertX ? -value.x : value.x, invertY ? -value.y : value.y);
    }

    public partial class ClampProcessor : InputProcessor<float>
    {
        public float min;
        public float max;
        public override float Process(float value, InputControl control) => Mathf.Clamp(value, min, max);
    }

    public partial class NormalizeProcessor : InputProcessor<float>
    {
        public float min;
        public float max;
        public float zero;

        public override float Process(float value, InputControl control)
        {
            if (max == min)
            {
                return value;
            }
            if (zero > min)
            {
                return value >= zero ? (value - zero) / (max - zero) : -(zero - value) / (zero - min);
            }
            return (value - min) / (max - min);
        }
    }

    public partial class NormalizeVector2Processor : InputProcessor<Vector2>
    {
        public override Vector2 Process(Vector2 value, InputControl control) => value.normalized;
    }

    public partial class AxisDeadzoneProcessor : InputProcessor<float>
    {
        public float min;
        public float max;

        public override float Process(float value, InputControl control)
        {
            float lower = min > 0f ? min : InputSystem.settings.defaultDeadzoneMin;
            float upper = max > 0f ? max : InputSystem.settings.defaultDeadzoneMax;
            float abs = Math.Abs(value);
            if (abs < lower)
            {
                return 0f;
            }
            if (abs > upper)
            {
                return Math.Sign(value);
            }
            return Math.Sign(value) * ((abs - lower) / (upper - lower));
        }
    }

    public partial class StickDeadzoneProcessor : InputProcessor<Vector2>
    {
        public float min;
        public float max;

        public override Vector2 Process(Vector2 value, InputControl control)
        {
            float lower = min > 0f ? min : InputSystem.settings.defaultDeadzoneMin;
            float upper = max > 0f ? max : InputSystem.settings.defaultDeadzoneMax;
            float magnitude = value.magnitude;
            if (magnitude < lower)
            {
                return Vector2.zero;
            }
            float scaled = magnitude > upper ? 1f : (magnitude - lower) / (upper - lower);
            return value.normalized * scaled;
        }
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    public partial class HoldInteraction : IInputInteraction
    {
        public float duration;
        public float pressPoint;

        private float durationOrDefault => duration > 0f ? duration : InputSystem.settings.defaultHoldTime;
        private float pressPointOrDefault => pressPoint > 0f ? pressPoint : InputSystem.settings.defaultButtonPressPoint;

        public void Process(ref InputInteractionContext context)
        {
            if (context.timerHasExpired)
            {
                if (context.phase == InputActionPhase.Started)
                {
                    context.PerformedAndStayPerformed();
                }
                return;
            }
            switch (context.phase)
            {
                case InputActionPhase.Waiting:
                    if (context.ControlIsActuated(pressPointOrDefault))
                    {
                        context.Started();
                        context.SetTimeout(durationOrDefault);
                    }
                    break;
                case InputActionPhase.Started:
                    if (!context.ControlIsActuated())
                    {
                        context.Canceled();
                    }
                    break;
                case InputActionPhase.Performed:
                    if (!context.ControlIsActuated(pressPointOrDefault * InputSystem.settings.buttonReleaseThreshold))
                    {
                        context.Canceled();
                    }
                    break;
            }
        }

        public void Reset() { }
    }

    public partial class TapInteraction : IInputInteraction
    {
        public float duration;
        public float pressPoint;

        private float durationOrDefault => duration > 0f ? duration : InputSystem.settings.defaultTapTime;
        private float pressPointOrDefault => pressPoint > 0f ? pressPoint : InputSystem.settings.defaultButtonPressPoint;

        public void Process(ref InputInteractionContext context)
        {
            if (context.timerHasExpired)
            {
                context.Canceled();
                return;
            }
            if (context.isWaiting && context.ControlIsActuated(pressPointOrDefault))
            {
                context.Started();
                context.SetTimeout(durationOrDefault);
                return;
            }
            if (context.isStarted && !context.ControlIsActuated(pressPointOrDefault * InputSystem.settings.buttonReleaseThreshold))
            {
                context.Performed();
            }
        }

        public void Reset() { }
    }

    public partial class SlowTapInteraction : IInputInteraction
    {
        public float duration;
        public float pressPoint;

        private float durationOrDefault => duration > 0f ? duration : InputSystem.settings.defaultSlowTapTime;
        private float pressPointOrDefault => pressPoint > 0f ? pressPoint : InputSystem.settings.defaultButtonPressPoint;

        public void Process(ref InputInteractionContext context)
        {
            if (context.isWaiting && context.ControlIsActuated(pressPointOrDefault))
            {
                context.Started();
                return;
            }
            if (context.isStarted && !context.ControlIsActuated(pressPointOrDefault * InputSystem.settings.buttonReleaseThreshold))
            {
                if (context.time - context.startTime >= durationOrDefault)
                {
                    context.Performed();
                }
                else
                {
                    context.Canceled();
                }
            }
        }

        public void Reset() { }
    }

    public partial class MultiTapInteraction : IInputInteraction
    {
        private enum TapPhase
        {
            None,
            WaitingForNextRelease,
            WaitingForNextPress
        }

        public float tapTime;
        public float tapDelay;
        public int tapCount = 2;
        public float pressPoint;

        private TapPhase m_CurrentTapPhase;
        private int m_CurrentTapCount;
        private double m_CurrentTapStartTime;
        private double m_LastTapReleaseTime;

        private float tapTimeOrDefault => tapTime > 0f ? tapTime : InputSystem.settings.defaultTapTime;
        private float tapDelayOrDefault => tapDelay > 0f ? tapDelay : InputSystem.settings.multiTapDelayTime;
        private float pressPointOrDefault => pressPoint > 0f ? pressPoint : InputSystem.settings.defaultButtonPressPoint;

        public void Process(ref InputInteractionContext context)
        {
            if (context.timerHasExpired)
            {
                context.Canceled();
                return;
            }
            bool actuated = context.ControlIsActuated(pressPointOrDefault);
            switch (m_CurrentTapPhase)
            {
                case TapPhase.None:
                    if (actuated)
                    {
                        m_CurrentTapPhase = TapPhase.WaitingForNextRelease;
                        m_CurrentTapStartTime = context.time;
                        context.Started();
                        context.SetTimeout(tapTimeOrDefault);
                    }
                    break;
                case TapPhase.WaitingForNextRelease:
                    if (!context.ControlIsActuated(pressPointOrDefault * InputSystem.settings.buttonReleaseThreshold))
                    {
                        if (context.time - m_CurrentTapStartTime <= tapTimeOrDefault)
                        {
                            m_CurrentTapCount++;
                            if (m_CurrentTapCount >= tapCount)
                            {
                                context.Performed();
                            }
                            else
                            {
                                m_CurrentTapPhase = TapPhase.WaitingForNextPress;
                                m_LastTapReleaseTime = context.time;
                                context.SetTimeout(tapDelayOrDefault);
                            }
                        }
                        else
                        {
                            context.Canceled();
                        }
                    }
                    break;
                case TapPhase.WaitingForNextPress:
                    if (actuated)
                    {
                        if (context.time - m_LastTapReleaseTime <= tapDelayOrDefault)
                        {
                            m_CurrentTapPhase = TapPhase.WaitingForNextRelease;
                            m_CurrentTapStartTime = context.time;
                            context.SetTimeout(tapTimeOrDefault);
                        }
                        else
                        {
                            context.Canceled();
                        }
                    }
                    break;
            }
        }

        public void Reset()
        {
            m_CurrentTapPhase = TapPhase.None;
            m_CurrentTapCount = 0;
            m_CurrentTapStartTime = 0;
            m_LastTapReleaseTime = 0;
        }
    }

    public enum PressBehavior
    {
        PressOnly = 0,
        ReleaseOnly = 1,
        PressAndRelease = 2
    }

    public partial class PressInteraction : IInputInteraction
    {
        public float pressPoint;
        public PressBehavior behavior;

        private bool m_WaitingForRelease;

        private float pressPointOrDefault => pressPoint > 0f ? pressPoint : InputSystem.settings.defaultButtonPressPoint;
        private float releasePointOrDefault => pressPointOrDefault * InputSystem.settings.buttonReleaseThreshold;

        public void Process(ref InputInteractionContext context)
        {
            float magnitude = context.ComputeMagnitude();
            bool pressed = magnitude >= pressPointOrDefault;
            bool released = magnitude <= releasePointOrDefault;
            if (m_WaitingForRelease)
            {
                if (released)
                {
                    m_WaitingForRelease = false;
                    if (behavior == PressBehavior.PressOnly)
                    {
                        context.Canceled();
                    }
                    else
                    {
                        context.Performed();
                    }
                }
            }
            else if (pressed)
            {
                m_WaitingForRelease = true;
                if (behavior == PressBehavior.ReleaseOnly)
                {
                    context.Started();
                }
                else
                {
                    context.PerformedAndStayPerformed();
                }
            }
        }

        public void Reset() => m_WaitingForRelease = false;
    }
}
