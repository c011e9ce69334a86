// Stand-in for FMOD Studio API: silent Studio System, EventDescription, EventInstance, Bus, enums and callback types.
using System;
using System.Runtime.InteropServices;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum EVENT_PROPERTY
    {
        CHANNELPRIORITY = 0,
        SCHEDULE_DELAY,
        SCHEDULE_LOOKAHEAD,
        MINIMUM_DISTANCE,
        MAXIMUM_DISTANCE,
        COOLDOWN,
        MAX
    }

    public enum PARAMETER_TYPE
    {
        GAME_CONTROLLED,
        AUTOMATIC_DISTANCE,
        AUTOMATIC_EVENT_CONE_ANGLE,
        AUTOMATIC_EVENT_ORIENTATION,
        AUTOMATIC_DIRECTION,
        AUTOMATIC_ELEVATION,
        AUTOMATIC_LISTENER_ORIENTATION,
        AUTOMATIC_SPEED,
        AUTOMATIC_SPEED_ABSOLUTE,
        AUTOMATIC_DISTANCE_NORMALIZED,
        MAX
    }

    [Flags]
    public enum PARAMETER_FLAGS : uint
    {
        READONLY = 0x00000001,
        AUTOMATIC = 0x00000002,
        GLOBAL = 0x00000004,
        DISCRETE = 0x00000008,
        LABELED = 0x00000010
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        CREATED = 0x00000001,
        DESTROYED = 0x00000002,
        STARTING = 0x00000004,
        STARTED = 0x00000008,
        RESTARTED = 0x00000010,
        STOPPED = 0x00000020,
        START_FAILED = 0x00000040,
        CREATE_PROGRAMMER_SOUND = 0x00000080,
        DESTROY_PROGRAMMER_SOUND = 0x00000100,
        PLUGIN_CREATED = 0x00000200,
        PLUGIN_DESTROYED = 0x00000400,
        TIMELINE_MARKER = 0x00000800,
        TIMELINE_BEAT = 0x00001000,
        SOUND_PLAYED = 0x00002000,
        SOUND_STOPPED = 0x00004000,
        REAL_TO_VIRTUAL = 0x00008000,
        VIRTUAL_TO_REAL = 0x00010000,
        START_EVENT_COMMAND = 0x00020000,
        NESTED_TIMELINE_BEAT = 0x00040000,
        ALL = 0xFFFFFFFF
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    [StructLayout(LayoutKind.Sequential)]
    public partial struct PARAMETER_ID : IEquatable<PARAMETER_ID>
    {
        public uint data1;
        public uint data2;

        public bool Equals(PARAMETER_ID other) => data1 == other.data1 && data2 == other.data2;

        public override bool Equals(object obj) => obj is PARAMETER_ID other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(data1, data2);
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct PARAMETER_DESCRIPTION
    {
        public StringWrapper name;
        public PARAMETER_ID id;
        public float minimum;
        public float maximum;
        public float defaultvalue;
        public PARAMETER_TYPE type;
        public PARAMETER_FLAGS flags;
        public GUID guid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct PROGRAMMER_SOUND_PROPERTIES
    {
        public StringWrapper name;
        public IntPtr sound;
        public int subsoundIndex;
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct SOUND_INFO
    {
        public IntPtr name_or_data;
        public MODE mode;
        public CREATESOUNDEXINFO exinfo;
        public int subsoundindex;
    }

    public partial struct System
    {
        public IntPtr handle;

        public System(IntPtr ptr)
        {
            handle = ptr;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = StudioRuntime.Describe(name);
            // Returns OK for every name, while FMOD Studio reports an error when no global
            // parameter has that name.
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            // Any id is stored with OK and ignoreseekspeed has no effect, whereas FMOD Studio
            // rejects an id it does not know and applies the parameter's seek speed unless told to
            // ignore it.
            StudioRuntime.GlobalParameters[id] = value;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return setParameterByID(StudioRuntime.Describe(name).id, value, ignoreseekspeed);
        }

        public RESULT getSoundInfo(string key, out SOUND_INFO info)
        {
            info = new SOUND_INFO();
            // Always gives ERR_EVENT_NOTFOUND with an empty info, so no audio table key is ever
            // found in this stub, unlike FMOD Studio.
            return RESULT.ERR_EVENT_NOTFOUND;
        }
    }

    public partial struct EventDescription
    {
        public IntPtr handle;

        public EventDescription(IntPtr ptr)
        {
            handle = ptr;
        }

        public bool isValid() => StudioRuntime.Descriptions.ContainsKey(handle);

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = StudioRuntime.Describe(name);
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            if (!isValid())
            {
                instance = default;
                return RESULT.ERR_INVALID_HANDLE;
            }

            instance = StudioRuntime.CreateInstance(StudioRuntime.Descriptions[handle]);
            return RESULT.OK;
        }
    }

    public partial struct EventInstance
    {
        public IntPtr handle;

        public EventInstance(IntPtr ptr)
        {
            handle = ptr;
        }

        private InstanceState State => StudioRuntime.Instances.TryGetValue(handle, out var state) ? state : null;

        public void clearHandle() => handle = IntPtr.Zero;

        public bool isValid() => State != null;

        public RESULT start()
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Start();
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            // The mode argument is ignored, so ALLOWFADEOUT and IMMEDIATE take the same path in
            // this stub.
            state.Stop();
            return RESULT.OK;
        }

        public RESULT release()
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Released = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var instance = State;
            if (instance == null)
            {
                state = PLAYBACK_STATE.STOPPED;
                return RESULT.ERR_INVALID_HANDLE;
            }

            // Reading the state calls Advance on it first, so in this stub a query can change the
            // instance, while in FMOD Studio this call only reads.
            instance.Advance();
            state = instance.Playback;
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            var state = State;
            description = state == null ? default : new EventDescription(state.Description.Handle);
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.SetPaused(paused);
            return RESULT.OK;
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Properties[index] = value;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return setParameterByID(StudioRuntime.Describe(name).id, value, ignoreseekspeed);
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            // Any id is accepted and ignoreseekspeed has no effect in this stub, unlike FMOD
            // Studio, which rejects an id the event does not define.
            state.Parameters[id] = value;
            return RESULT.OK;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Callback = callback;
            state.CallbackMask = callbackmask;
            return RESULT.OK;
        }

        public RESULT getUserData(out IntPtr userdata)
        {
            var state = State;
            userdata = state?.UserData ?? IntPtr.Zero;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setUserData(IntPtr userdata)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.UserData = userdata;
            return RESULT.OK;
        }
    }

    public partial struct Bus
    {
        public IntPtr handle;

        public Bus(IntPtr ptr)
        {
            handle = ptr;
        }

        private MixerState State => StudioRuntime.Mixers.TryGetValue(handle, out var state) ? state : null;

        public RESULT getVolume(out float volume)
        {
            return getVolume(out volume, out _);
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            var state = State;
            // finalvolume is always set equal to volume in this stub, while in FMOD Studio the
            // final volume also includes the effects of snapshots and automation on the bus.
            volume = finalvolume = state?.Volume ?? 0f;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Volume = volume;
            return RESULT.OK;
        }

        public RESULT stopAllEvents(STOP_MODE mode)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            // The stop mode is ignored in this stub.
            StudioRuntime.StopAllOnBus(state.Path);
            return RESULT.OK;
        }
    }
}
