// Stand-in for the Unity engine: AudioSource, AudioClip and Animator (keep their state; play nothing).
using System.Collections.Generic;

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

    public partial class Animator : Behaviour
    {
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
        }
    }
}
