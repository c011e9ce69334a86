// Stand-in for the Unity engine: ParticleSystem with its play state and the modules the game sets (emits nothing).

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
            public MinMaxGradient color = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        }

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        /// <summary>
        /// The value is only stored, so setting it seeks nothing here, whereas in Unity it sets the
        /// playback position.
        /// </summary>
        public float time { get; set; }

        /// <summary>
        /// The flag is only stored; nothing is emitted here, so there is no random sequence for it
        /// to seed.
        /// </summary>
        public bool useAutoRandomSeed { get; set; } = true;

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

        /// <summary>
        /// stopBehavior is ignored and no particles exist here, so both values only clear the play
        /// flags and reset time to 0. In Unity, StopEmitting lets particles that are already alive
        /// finish, and StopEmittingAndClear removes them.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = false;
                ps.paused = false;
                ps.time = 0f;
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

            public ParticleSystemCurveMode mode { get; set; }

            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public float curveMultiplier { get; set; }

            public AnimationCurve curveMin { get; set; }

            public AnimationCurve curveMax { get; set; }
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

            public ParticleSystemGradientMode mode { get; set; }

            public Color colorMin { get; set; }

            public Color colorMax { get; set; }

            public Gradient gradientMin { get; set; }

            public Gradient gradientMax { get; set; }
        }

        public partial struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;
        }

        public partial struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) => this.system = system;

            /// <summary>
            /// The flag is only stored; turning it off changes nothing here, since nothing is
            /// emitted either way.
            /// </summary>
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
        }

        public partial struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system) => this.system = system;

            public MinMaxGradient color
            {
                get => system.m_ColorOverLifetime.color;
                set => system.m_ColorOverLifetime.color = value;
            }
        }
    }
}
