// Stand-in for FMOD for Unity (FMODUnity): RuntimeManager, EventReference, StudioEventEmitter, Settings, BankRef and exceptions.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public partial struct EventReference
    {
        public FMOD.GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull;

        public static EventReference Find(string path) => RuntimeManager.PathToEventReference(path);

        public override string ToString() => string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
    }

    public enum EmitterGameEvent
    {
        None,
        ObjectStart,
        ObjectDestroy,
        TriggerEnter,
        TriggerExit,
        TriggerEnter2D,
        TriggerExit2D,
        CollisionEnter,
        CollisionExit,
        CollisionEnter2D,
        CollisionExit2D,
        ObjectEnable,
        ObjectDisable,
        ObjectMouseEnter,
        ObjectMouseExit,
        ObjectMouseDown,
        ObjectMouseUp,
        UIMouseEnter,
        UIMouseExit,
        UIMouseDown,
        UIMouseUp
    }

    [Serializable]
    public partial class ParamRef
    {
        public string Name;
        public float Value;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public partial class BankRefAttribute : Attribute
    {
    }

    public partial class EventNotFoundException : Exception
    {
        public FMOD.GUID Guid;

        public EventNotFoundException(FMOD.GUID guid) : base("[FMOD] Event not found: " + guid)
        {
            Guid = guid;
        }
    }

    public partial class BusNotFoundException : Exception
    {
        public string BusPath;

        public BusNotFoundException(string busPath) : base("[FMOD] Bus not found: " + busPath)
        {
            BusPath = busPath;
        }
    }

    public partial class Settings : ScriptableObject
    {
        private static Settings instance;

        public bool StopEventsOutsideMaxDistance;
        public bool AutomaticEventLoading = true;

        /// <summary>
        /// Always makes a fresh blank Settings object with default field values. FMOD for Unity
        /// instead loads the settings asset saved in the project.
        /// </summary>
        public static Settings Instance => instance ??= CreateInstance<Settings>();
    }

    public static partial class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new ATTRIBUTES_3D
        {
            position = pos.ToFMODVector(),
            forward = new VECTOR { z = 1 },
            up = new VECTOR { y = 1 }
        };

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform) => transform.position.To3DAttributes();
    }

    public partial class RuntimeManager : MonoBehaviour
    {
        public static TimeSpan StandInEventLength
        {
            get => TimeSpan.FromSeconds(StudioRuntime.EventLengthSeconds);
            set => StudioRuntime.EventLengthSeconds = value.TotalSeconds;
        }

        public static FMOD.Studio.System StudioSystem
        {
            get
            {
                EnsureInitialized();
                // Always returns a new wrapper around the fixed handle 1, whereas FMOD for Unity
                // returns its live, initialised Studio system.
                return new FMOD.Studio.System(new IntPtr(1));
            }
        }

        public static FMOD.System CoreSystem
        {
            get
            {
                EnsureInitialized();
                return StudioRuntime.CoreSystem;
            }
        }

        /// <summary>
        /// Always true here. FMOD for Unity reports whether the banks named in its settings have
        /// finished loading.
        /// </summary>
        public static bool HaveAllBanksLoaded => true;

        private static void EnsureInitialized()
        {
            StudioRuntime.Initialized = true;
        }

        public static void StandInUpdate()
        {
            if (StudioRuntime.Initialized)
            {
                StudioRuntime.Update();
            }
        }

        public static void StandInReset()
        {
            StudioRuntime.Reset();
        }

        public static FMOD.GUID PathToGUID(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new FMOD.GUID();
            }

            if (path.StartsWith("{", StringComparison.Ordinal))
            {
                return FMOD.GUID.Parse(path);
            }

            // Any other path gets a GUID hashed from its text, so an unknown path always resolves
            // here. FMOD for Unity looks the path up in the loaded banks instead.
            return StudioRuntime.GuidForPath(path);
        }

        public static EventReference PathToEventReference(string path)
        {
            return new EventReference { Guid = PathToGUID(path), Path = path };
        }

        public static EventDescription GetEventDescription(EventReference eventReference)
        {
            EnsureInitialized();
            if (eventReference.IsNull && string.IsNullOrEmpty(eventReference.Path))
            {
                throw new EventNotFoundException(eventReference.Guid);
            }

            // Any reference with a path or a non-null GUID yields a description, created on first
            // use. FMOD for Unity throws EventNotFoundException when the banks hold no such event.
            return StudioRuntime.GetDescription(eventReference.Path, eventReference.Guid);
        }

        private static EventInstance Create(EventDescription description)
        {
            description.createInstance(out EventInstance instance);
            return instance;
        }

        public static EventInstance CreateInstance(EventReference eventReference) => Create(GetEventDescription(eventReference));

        private static void PlayOneShot(EventInstance instance, Vector3 position)
        {
            instance.set3DAttributes(position.To3DAttributes());
            instance.start();
            instance.release();
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = new Vector3())
        {
            PlayOneShot(CreateInstance(eventReference), position);
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            if (StudioRuntime.Instances.TryGetValue(instance.handle, out var state))
            {
                state.AttachedTo = transform;
                if (transform != null)
                {
                    state.Attributes = transform.To3DAttributes();
                }
            }
        }

        public static void DetachInstanceFromGameObject(EventInstance instance)
        {
            if (StudioRuntime.Instances.TryGetValue(instance.handle, out var state))
            {
                state.AttachedTo = null;
            }
        }

        public static Bus GetBus(string path)
        {
            EnsureInitialized();
            if (string.IsNullOrEmpty(path))
            {
                throw new BusNotFoundException(path);
            }

            // Any non-empty path yields a bus, created on first request. FMOD for Unity throws
            // BusNotFoundException for a bus that is not in the loaded banks.
            return StudioRuntime.GetBus(path);
        }

        public static void LoadBank(string bankName, bool loadSamples = false)
        {
            EnsureInitialized();
            // Only records the name, and loadSamples is ignored. FMOD for Unity reads the bank
            // file into the Studio system.
            StudioRuntime.LoadedBanks.Add(bankName);
        }
    }

    public partial class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public EmitterGameEvent EventPlayTrigger = EmitterGameEvent.None;
        public EmitterGameEvent EventStopTrigger = EmitterGameEvent.None;
        public bool AllowFadeout = true;
        public bool TriggerOnce;
        public ParamRef[] Params = new ParamRef[0];
        public float OverrideMinDistance = -1f;
        public float OverrideMaxDistance = -1f;

        protected EventInstance instance;
        private bool hasTriggered;
        private readonly List<ParamRef> cachedParams = new List<ParamRef>();

        public bool IsActive { get; private set; }

        private void Start()
        {
            HandleGameEvent(EmitterGameEvent.ObjectStart);
        }

        private void OnEnable()
        {
            HandleGameEvent(EmitterGameEvent.ObjectEnable);
        }

        private void OnDisable()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDisable);
        }

        private void OnDestroy()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDestroy);
            if (instance.isValid())
            {
                RuntimeManager.DetachInstanceFromGameObject(instance);
                instance.release();
                instance.clearHandle();
            }
        }

        protected void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (EventPlayTrigger == gameEvent && gameEvent != EmitterGameEvent.None)
            {
                Play();
            }

            if (EventStopTrigger == gameEvent && gameEvent != EmitterGameEvent.None)
            {
                Stop();
            }
        }

        public void Play()
        {
            if (TriggerOnce && hasTriggered)
            {
                return;
            }

            if (EventReference.IsNull)
            {
                return;
            }

            if (instance.isValid())
            {
                instance.release();
                instance.clearHandle();
            }

            // The attenuation overrides and Settings.StopEventsOutsideMaxDistance are never
            // consulted here. FMOD for Unity's emitter applies those overrides and can skip events
            // beyond their maximum distance.
            instance = RuntimeManager.CreateInstance(EventReference);
            instance.set3DAttributes(transform.To3DAttributes());
            RuntimeManager.AttachInstanceToGameObject(instance, transform);
            foreach (var param in Params ?? new ParamRef[0])
            {
                instance.setParameterByName(param.Name, param.Value);
            }

            foreach (var param in cachedParams)
            {
                instance.setParameterByName(param.Name, param.Value);
            }

            instance.start();
            hasTriggered = true;
            IsActive = true;
        }

        public void Stop()
        {
            IsActive = false;
            cachedParams.Clear();
            if (instance.isValid())
            {
                instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
                instance.release();
                if (!AllowFadeout)
                {
                    instance.clearHandle();
                }
            }
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            var cached = cachedParams.Find(p => p.Name == name);
            if (cached == null)
            {
                cached = new ParamRef { Name = name };
                cachedParams.Add(cached);
            }

            cached.Value = value;
            if (instance.isValid())
            {
                instance.setParameterByName(name, value, ignoreseekspeed);
            }
        }
    }
}
