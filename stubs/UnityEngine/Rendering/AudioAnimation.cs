// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener and Animator (keep their state; play nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        private float[] data = new float[0];

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public int samples { get; private set; }

        public int channels { get; private set; } = 1;

        public int frequency { get; private set; } = 44100;

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public partial class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        private bool playing;
        private bool paused;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => m_Pitch;
            set => m_Pitch = value;
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public bool mute
        {
            get => m_Mute;
            set => m_Mute = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public bool isPlaying => playing && !paused;

        public float time { get; set; }

        public void Play()
        {
            playing = m_Clip != null;
            paused = false;
            time = 0f;
        }

        public void Play(ulong delay) => Play();

        public void PlayDelayed(float delay) => Play();

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0f;
        }

        public void Pause() => paused = playing;

        public void UnPause() => paused = false;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
        }
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        public static bool pause { get; set; }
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

        public bool applyRootMotion { get; set; }

        public string currentStateName { get; private set; }

        public int currentStateHash { get; private set; }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);

        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentStateName = stateName;
            currentStateHash = StringToHash(stateName);
        }

        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);

        public void Play(int stateNameHash, int layer, float normalizedTime = float.NegativeInfinity)
        {
            currentStateName = null;
            currentStateHash = stateNameHash;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id) => triggers.Add(id);

        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));

        public void ResetTrigger(int id) => triggers.Remove(id);

        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;

        public void SetBool(int id, bool value) => bools[id] = value;

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;

        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;

        public void SetFloat(int id, float value) => floats[id] = value;

        public float GetFloat(string name) => GetFloat(StringToHash(name));

        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;

        public void SetInteger(string name, int value) => integers[StringToHash(name)] = value;

        public void SetInteger(int id, int value) => integers[id] = value;

        public int GetInteger(string name) => GetInteger(StringToHash(name));

        public int GetInteger(int id) => integers.TryGetValue(id, out int v) ? v : 0;
    }
}
