// Stand-in for the Unity engine: ParticleSystem with its play state and the modules the game sets (emits nothing).
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public partial class ParticleSystem : Component
    {
        [SerializeField] private MainData m_Main = new MainData();
        [SerializeField] private EmissionData m_Emission = new EmissionData();
        [SerializeField] private ColorOverLifetimeData m_ColorOverLifetime = new ColorOverLifetimeData();
        private bool playing;
        private bool paused;

        [System.Serializable]
        internal class MainData
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxCurve startSpeed = new MinMaxCurve(5f);
            public MinMaxCurve startSize = new MinMaxCurve(1f);
            public MinMaxCurve startRotation = new MinMaxCurve(0f);
            public MinMaxCurve startDelay = new MinMaxCurve(0f);
            public MinMaxCurve gravityModifier = new MinMaxCurve(0f);
            public MinMaxGradient startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
            public float simulationSpeed = 1f;
            public int maxParticles = 1000;
        }

        [System.Serializable]
        internal class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
        }

        [System.Serializable]
        internal class ColorOverLifetimeData
        {
            public bool enabled;
            public MinMaxGradient color = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        }

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public bool isPlaying => playing && !paused;

        public bool isPaused => paused;

        public bool isStopped => !playing && !paused;

        public bool isEmitting => playing && !paused && m_Emission.enabled;

        public int particleCount => 0;

        public float time { get; set; }

        public bool useAutoRandomSeed { get; set; } = true;

        public uint randomSeed { get; set; }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = true;
                ps.paused = false;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = false;
                ps.paused = false;
                ps.time = 0f;
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren).Where(p => p.playing))
            {
                ps.paused = true;
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
        }

        public void Emit(int count)
        {
        }

        public bool IsAlive() => IsAlive(true);

        public bool IsAlive(bool withChildren) => Systems(withChildren).Any(p => p.playing);

        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.time = restart ? t : ps.time + t;
                ps.paused = true;
                ps.playing = true;
            }
        }

        public partial struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constant;
                constantMax = constant;
                curveMultiplier = 1f;
                curveMin = null;
                curveMax = null;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
                curveMultiplier = 1f;
                curveMin = null;
                curveMax = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                mode = ParticleSystemCurveMode.Curve;
                constantMin = 0f;
                constantMax = 0f;
                curveMultiplier = multiplier;
                curveMin = null;
                curveMax = curve;
            }

            public ParticleSystemCurveMode mode { get; set; }

            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public float constant
            {
                get => constantMax;
                set => constantMax = value;
            }

            public float curveMultiplier { get; set; }

            public AnimationCurve curveMin { get; set; }

            public AnimationCurve curveMax { get; set; }

            public AnimationCurve curve
            {
                get => curveMax;
                set => curveMax = value;
            }

            public float Evaluate(float time) => Evaluate(time, 1f);

            public float Evaluate(float time, float lerpFactor) => mode switch
            {
                ParticleSystemCurveMode.Constant => constantMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(constantMin, constantMax, lerpFactor),
                ParticleSystemCurveMode.Curve => curveMax != null ? curveMax.Evaluate(time) * curveMultiplier : 0f,
                _ => Mathf.Lerp(curveMin != null ? curveMin.Evaluate(time) : 0f, curveMax != null ? curveMax.Evaluate(time) : 0f, lerpFactor) * curveMultiplier
            };

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public partial struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                colorMin = color;
                colorMax = color;
                gradientMin = null;
                gradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
                gradientMin = null;
                gradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
                colorMin = default;
                colorMax = default;
                gradientMin = null;
                gradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max)
            {
                mode = ParticleSystemGradientMode.TwoGradients;
                colorMin = default;
                colorMax = default;
                gradientMin = min;
                gradientMax = max;
            }

            public ParticleSystemGradientMode mode { get; set; }

            public Color colorMin { get; set; }

            public Color colorMax { get; set; }

            public Color color
            {
                get => colorMax;
                set => colorMax = value;
            }

            public Gradient gradientMin { get; set; }

            public Gradient gradientMax { get; set; }

            public Gradient gradient
            {
                get => gradientMax;
                set => gradientMax = value;
            }

            public Color Evaluate(float time) => Evaluate(time, 1f);

            public Color Evaluate(float time, float lerpFactor) => mode switch
            {
                ParticleSystemGradientMode.Color => colorMax,
                ParticleSystemGradientMode.TwoColors => Color.Lerp(colorMin, colorMax, lerpFactor),
                ParticleSystemGradientMode.Gradient => gradientMax != null ? gradientMax.Evaluate(time) : colorMax,
                ParticleSystemGradientMode.TwoGradients => Color.Lerp(gradientMin != null ? gradientMin.Evaluate(time) : colorMin, gradientMax != null ? gradientMax.Evaluate(time) : colorMax, lerpFactor),
                _ => colorMax
            };

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public partial struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            private MainData Data => system.m_Main;

            public float duration
            {
                get => Data.duration;
                set => Data.duration = value;
            }

            public bool loop
            {
                get => Data.loop;
                set => Data.loop = value;
            }

            public bool playOnAwake
            {
                get => Data.playOnAwake;
                set => Data.playOnAwake = value;
            }

            public MinMaxCurve startLifetime
            {
                get => Data.startLifetime;
                set => Data.startLifetime = value;
            }

            public MinMaxCurve startSpeed
            {
                get => Data.startSpeed;
                set => Data.startSpeed = value;
            }

            public MinMaxCurve startSize
            {
                get => Data.startSize;
                set => Data.startSize = value;
            }

            public MinMaxCurve startRotation
            {
                get => Data.startRotation;
                set => Data.startRotation = value;
            }

            public MinMaxCurve startDelay
            {
                get => Data.startDelay;
                set => Data.startDelay = value;
            }

            public MinMaxCurve gravityModifier
            {
                get => Data.gravityModifier;
                set => Data.gravityModifier = value;
            }

            public MinMaxGradient startColor
            {
                get => Data.startColor;
                set => Data.startColor = value;
            }

            public float simulationSpeed
            {
                get => Data.simulationSpeed;
                set => Data.simulationSpeed = value;
            }

            public int maxParticles
            {
                get => Data.maxParticles;
                set => Data.maxParticles = value;
            }
        }

        public partial struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) => this.system = system;

            public bool enabled
            {
                get => system.m_Emission.enabled;
                set => system.m_Emission.enabled = value;
            }

            public MinMaxCurve rateOverTime
            {
                get => system.m_Emission.rateOverTime;
                set => system.m_Emission.rateOverTime = value;
            }

            public float rateOverTimeMultiplier
            {
                get => system.m_Emission.rateOverTime.constantMax;
                set
                {
                    MinMaxCurve c = system.m_Emission.rateOverTime;
                    c.constantMax = value;
                    system.m_Emission.rateOverTime = c;
                }
            }

            public MinMaxCurve rateOverDistance
            {
                get => system.m_Emission.rateOverDistance;
                set => system.m_Emission.rateOverDistance = value;
            }
        }

        public partial struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system) => this.system = system;

            public bool enabled
            {
                get => system.m_ColorOverLifetime.enabled;
                set => system.m_ColorOverLifetime.enabled = value;
            }

            public MinMaxGradient color
            {
                get => system.m_ColorOverLifetime.color;
                set => system.m_ColorOverLifetime.color = value;
            }
        }
    }
}
