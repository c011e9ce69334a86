// Stand-in for the Unity engine: Time, advanced by the frame loop (EngineLoop).
using System.Diagnostics;

namespace UnityEngine
{
    public partial class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedTime { get; internal set; }

        public static float fixedUnscaledTime { get; internal set; }

        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static bool inFixedTimeStep { get; internal set; }

        /// <summary>
        /// Counts from this class's Stopwatch start, and Reset doesn't restart it. Unity counts
        /// real seconds since the application started.
        /// </summary>
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = fixedUnscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
