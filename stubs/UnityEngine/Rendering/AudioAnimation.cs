// Stand-in for the Unity engine: AudioSource and AudioClip (keep their state; play nothing); Animator, RuntimeAnimatorController, AnimationClip and AnimationEvent (a state plays its clip for the clip's length with the frame loop's time and sends the clip's events).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        private float[] data = new float[0];

        public int channels { get; private set; } = 1;

        public int frequency { get; private set; } = 44100;
    }

    public partial class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_PlayOnAwake = true;
        private bool playing;
        private bool paused;

        public float time { get; set; }

        public void Play()
        {
            playing = m_Clip != null;
            paused = false;
            time = 0f;
        }
    }

    public sealed partial class AnimationEvent
    {
        public float time { get; set; }

        public string functionName { get; set; }
    }

    /// <summary>
    /// A clip of a length, with events at times (no curves: nothing is animated).
    /// </summary>
    public sealed partial class AnimationClip : Object
    {
        private readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();

        public float length { get; set; }

        public AnimationEvent[] events => clipEvents.ToArray();

        public void AddEvent(AnimationEvent evt) => clipEvents.Add(evt);
    }

    /// <summary>
    /// An animator's states, each a clip played under the state's name.
    /// </summary>
    public partial class RuntimeAnimatorController : Object
    {
        private readonly Dictionary<string, AnimationClip> states = new Dictionary<string, AnimationClip>();

        public void StandInAddState(string name, AnimationClip clip) => states[name] = clip;

        internal AnimationClip StandInClip(string state) => state != null && states.TryGetValue(state, out AnimationClip clip) ? clip : null;
    }

    public partial class Animator : Behaviour
    {
        private static readonly List<Animator> Playing = new List<Animator>();

        [SerializeField] private RuntimeAnimatorController m_Controller;
        private AnimationClip clip;
        private float clipTime;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set => m_Controller = value;
        }

        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> integers = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly HashSet<int> triggers = new HashSet<int>();
        private static readonly Dictionary<string, int> Hashes = new Dictionary<string, int>();

        public static int StringToHash(string name)
        {
            lock (Hashes)
            {
                if (!Hashes.TryGetValue(name, out int hash))
                {
                    hash = name.GetHashCode();
                    Hashes[name] = hash;
                }
                return hash;
            }
        }

        public float speed { get; set; } = 1f;

        public string currentStateName { get; private set; }

        public int currentStateHash { get; private set; }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentStateName = stateName;
            currentStateHash = StringToHash(stateName);
            clip = m_Controller != null ? m_Controller.StandInClip(stateName) : null;
            clipTime = clip != null && !float.IsNegativeInfinity(normalizedTime) ? normalizedTime * clip.length : 0f;
            Playing.Remove(this);
            if (clip != null)
            {
                Playing.Add(this);
            }
        }

        /// <summary>
        /// Disabled, an animator goes back to no state, as the engine's does (it does not keep
        /// its state on disable).
        /// </summary>
        internal override void Deactivated()
        {
            base.Deactivated();
            Stop();
        }

        private void Stop()
        {
            clip = null;
            Playing.Remove(this);
        }

        internal static void StandInUpdate(float deltaTime)
        {
            Playing.RemoveAll(a => !a);
            foreach (Animator animator in Playing.ToList())
            {
                if (animator.clip != null && animator.isActiveAndEnabled)
                {
                    animator.Advance(deltaTime * animator.speed);
                }
            }
        }

        internal static void StandInReset() => Playing.Clear();

        /// <summary>
        /// Sends each event that the clip's time passes to the animator's object; at its end the
        /// clip stops there.
        /// </summary>
        private void Advance(float deltaTime)
        {
            AnimationClip playing = clip;
            float from = clipTime;
            bool end = from + deltaTime >= playing.length;
            clipTime = end ? playing.length : from + deltaTime;
            foreach (AnimationEvent evt in playing.events.Where(e => e.time >= from && (e.time < clipTime || (end && e.time <= clipTime))).OrderBy(e => e.time))
            {
                SendMessage(evt.functionName, null, SendMessageOptions.RequireReceiver);
                if (clip != playing)
                {
                    return;
                }
            }
            if (end)
            {
                Stop();
            }
        }
    }
}
