// Stand-in for FMOD Studio: the in-memory state behind the handles (event instances with timed playback and callbacks, buses, VCAs, parameters).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FMOD.Studio
{
    internal sealed partial class DescriptionState
    {
        public IntPtr Handle;
        public string Path;
        public GUID Guid;
    }

    internal sealed partial class MixerState
    {
        public string Path;
        public float Volume = 1f;
    }

    internal sealed partial class InstanceState
    {
        public IntPtr Handle;
        public DescriptionState Description;
        public PLAYBACK_STATE Playback = PLAYBACK_STATE.STOPPED;
        public float Volume = 1f;
        public float Pitch = 1f;
        public bool Paused;
        public bool Released;
        public IntPtr UserData;
        public EVENT_CALLBACK Callback;
        public EVENT_CALLBACK_TYPE CallbackMask;
        public ATTRIBUTES_3D Attributes;
        public UnityEngine.Transform AttachedTo;
        public readonly Dictionary<PARAMETER_ID, float> Parameters = new Dictionary<PARAMETER_ID, float>();
        public readonly Dictionary<EVENT_PROPERTY, float> Properties = new Dictionary<EVENT_PROPERTY, float>();

        private readonly Queue<EVENT_CALLBACK_TYPE> pending = new Queue<EVENT_CALLBACK_TYPE>();
        private double startedAt;
        private double pausedAt;
        private double length;
        private bool soundPlaying;
        private bool startReported;
        private IntPtr programmerSound;

        private double Elapsed => (Paused ? pausedAt : StudioRuntime.Now) - startedAt;

        public void Start()
        {
            if (Playback != PLAYBACK_STATE.STOPPED)
            {
                startedAt = StudioRuntime.Now;
                pausedAt = startedAt;
                pending.Enqueue(EVENT_CALLBACK_TYPE.RESTARTED);
                return;
            }

            Playback = PLAYBACK_STATE.PLAYING;
            startReported = false;
            startedAt = StudioRuntime.Now;
            pausedAt = startedAt;
            // Every event takes the same length from the shared EventLengthSeconds. In FMOD
            // Studio, an event's length comes from its authored content.
            length = StudioRuntime.EventLengthSeconds;
            soundPlaying = true;
            pending.Enqueue(EVENT_CALLBACK_TYPE.STARTING);
            pending.Enqueue(EVENT_CALLBACK_TYPE.STARTED);
            // Every start queues a programmer-sound request with blank properties. FMOD Studio
            // raises CREATE_PROGRAMMER_SOUND only for events that contain a programmer instrument.
            pending.Enqueue(EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND);
            pending.Enqueue(EVENT_CALLBACK_TYPE.SOUND_PLAYED);
        }

        public void Stop()
        {
            if (Playback != PLAYBACK_STATE.STOPPED)
            {
                End();
            }
        }

        public void SetPaused(bool paused)
        {
            if (paused && !Paused)
            {
                pausedAt = StudioRuntime.Now;
            }
            else if (!paused && Paused)
            {
                startedAt += StudioRuntime.Now - pausedAt;
            }

            Paused = paused;
        }

        public void Advance()
        {
            if (Playback == PLAYBACK_STATE.PLAYING && !Paused && startReported && Elapsed >= length)
            {
                End();
            }
        }

        private void End()
        {
            Playback = PLAYBACK_STATE.STOPPED;
            if (soundPlaying)
            {
                soundPlaying = false;
                pending.Enqueue(EVENT_CALLBACK_TYPE.SOUND_STOPPED);
                pending.Enqueue(EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND);
            }

            pending.Enqueue(EVENT_CALLBACK_TYPE.STOPPED);
        }

        public bool Dispatch()
        {
            while (pending.Count > 0)
            {
                Fire(pending.Dequeue());
            }
            startReported = Playback == PLAYBACK_STATE.PLAYING;

            if (Released && Playback == PLAYBACK_STATE.STOPPED)
            {
                Fire(EVENT_CALLBACK_TYPE.DESTROYED);
                FreeProgrammerSound();
                return true;
            }

            return false;
        }

        private void Fire(EVENT_CALLBACK_TYPE type)
        {
            IntPtr parameters = IntPtr.Zero;
            if (type == EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND || type == EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND)
            {
                if (programmerSound == IntPtr.Zero)
                {
                    programmerSound = Marshal.AllocHGlobal(Marshal.SizeOf<PROGRAMMER_SOUND_PROPERTIES>());
                    Marshal.StructureToPtr(new PROGRAMMER_SOUND_PROPERTIES(), programmerSound, false);
                }

                parameters = programmerSound;
            }

            if (Callback == null || (CallbackMask & type) == 0)
            {
                if (type == EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND)
                {
                    FreeProgrammerSound();
                }

                return;
            }

            try
            {
                Callback(type, Handle, parameters);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            if (type == EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND)
            {
                FreeProgrammerSound();
            }
        }

        private void FreeProgrammerSound()
        {
            if (programmerSound != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(programmerSound);
                programmerSound = IntPtr.Zero;
            }
        }
    }

    internal static partial class StudioRuntime
    {
        public static bool Initialized;
        public static bool Muted;
        public static bool AllPaused;
        public static double EventLengthSeconds;
        public static readonly FMOD.System CoreSystem = new FMOD.System(new IntPtr(1));
        public static readonly Dictionary<IntPtr, DescriptionState> Descriptions = new Dictionary<IntPtr, DescriptionState>();
        public static readonly Dictionary<IntPtr, InstanceState> Instances = new Dictionary<IntPtr, InstanceState>();
        public static readonly Dictionary<IntPtr, MixerState> Mixers = new Dictionary<IntPtr, MixerState>();
        public static readonly Dictionary<PARAMETER_ID, float> GlobalParameters = new Dictionary<PARAMETER_ID, float>();
        public static readonly HashSet<string> LoadedBanks = new HashSet<string>();

        private static readonly Dictionary<string, DescriptionState> descriptionsByKey = new Dictionary<string, DescriptionState>();
        private static readonly Dictionary<string, IntPtr> mixersByPath = new Dictionary<string, IntPtr>();
        private static readonly Dictionary<string, PARAMETER_DESCRIPTION> parameters = new Dictionary<string, PARAMETER_DESCRIPTION>();
        private static long nextHandle = 0x1000;

        public static double Now => UnityEngine.Time.unscaledTime;

        private static IntPtr NewHandle() => new IntPtr(++nextHandle);

        public static GUID GuidForPath(string path)
        {
            using (var md5 = global::System.Security.Cryptography.MD5.Create())
            {
                // The GUID is an MD5 hash of the path's UTF-8 text, so the same path always gives
                // the same GUID. FMOD Studio takes event GUIDs from bank metadata.
                return new GUID(new Guid(md5.ComputeHash(global::System.Text.Encoding.UTF8.GetBytes(path ?? ""))));
            }
        }

        public static EventDescription GetDescription(string path, GUID guid)
        {
            if (guid.IsNull && !string.IsNullOrEmpty(path))
            {
                guid = GuidForPath(path);
            }

            string key = guid.ToString();
            if (!descriptionsByKey.TryGetValue(key, out var state))
            {
                state = new DescriptionState { Handle = NewHandle(), Path = string.IsNullOrEmpty(path) ? key : path, Guid = guid };
                descriptionsByKey[key] = state;
                Descriptions[state.Handle] = state;
            }

            return new EventDescription(state.Handle);
        }

        public static EventInstance CreateInstance(DescriptionState description)
        {
            var state = new InstanceState { Handle = NewHandle(), Description = description };
            Instances[state.Handle] = state;
            return new EventInstance(state.Handle);
        }

        private static IntPtr Mixer(string path)
        {
            path ??= "";
            if (!mixersByPath.TryGetValue(path, out var handle))
            {
                handle = NewHandle();
                mixersByPath[path] = handle;
                Mixers[handle] = new MixerState { Path = path };
            }

            return handle;
        }

        public static Bus GetBus(string path) => new Bus(Mixer(path));

        /// <summary>
        /// A description is made up for any name, with an unbounded range and an id from the
        /// insertion count. FMOD Studio knows only the parameters authored in the loaded banks.
        /// </summary>
        public static PARAMETER_DESCRIPTION Describe(string name)
        {
            name ??= "";
            if (!parameters.TryGetValue(name, out var description))
            {
                description = new PARAMETER_DESCRIPTION
                {
                    name = new StringWrapper(Utf8.Alloc(name)),
                    id = new PARAMETER_ID { data1 = (uint)(parameters.Count + 1), data2 = (uint)name.GetHashCode() },
                    minimum = float.MinValue,
                    maximum = float.MaxValue,
                    type = PARAMETER_TYPE.GAME_CONTROLLED
                };
                parameters[name] = description;
            }

            return description;
        }

        /// <summary>
        /// Instances are picked by matching the bus path's last segment against folders in the
        /// event path, and "bus:" or the master bus stops everything. FMOD Studio stops events by
        /// their actual mixer routing.
        /// </summary>
        public static void StopAllOnBus(string busPath)
        {
            string trimmed = (busPath ?? "").TrimEnd('/');
            int slash = trimmed.LastIndexOf('/');
            string group = slash >= 0 ? trimmed.Substring(slash + 1) : trimmed;
            bool all = trimmed == "bus:" || string.Equals(trimmed, "bus:/Master", StringComparison.OrdinalIgnoreCase);
            foreach (var state in new List<InstanceState>(Instances.Values))
            {
                string path = state.Description.Path ?? "";
                if (all || path.IndexOf("/" + group + "/", StringComparison.OrdinalIgnoreCase) >= 0 || path.EndsWith("/" + group, StringComparison.OrdinalIgnoreCase))
                {
                    state.Stop();
                }
            }
        }

        public static void Update()
        {
            foreach (var state in new List<InstanceState>(Instances.Values))
            {
                if (state.AttachedTo is object && state.AttachedTo == null)
                {
                    state.AttachedTo = null;
                }
                else if (state.AttachedTo != null)
                {
                    var p = state.AttachedTo.position;
                    state.Attributes.position = new VECTOR { x = p.x, y = p.y, z = p.z };
                }

                state.Advance();
                if (state.Dispatch())
                {
                    Instances.Remove(state.Handle);
                }
            }
        }

        public static void Reset()
        {
            Instances.Clear();
            GlobalParameters.Clear();
            LoadedBanks.Clear();
            Muted = false;
            AllPaused = false;
        }
    }
}
