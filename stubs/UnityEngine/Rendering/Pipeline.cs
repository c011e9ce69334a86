// Stand-in for the Unity render pipeline packages: Volume, VolumeProfile, VolumeComponent and parameters, Vignette, ChromaticAberration, Light2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    [Serializable]
    public partial class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;
        [SerializeField] private bool m_OverrideState;

        public VolumeParameter()
        {
        }

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public bool overrideState
        {
            get => m_OverrideState;
            set => m_OverrideState = value;
        }
    }

    [Serializable]
    public partial class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    [Serializable]
    public partial class ClampedFloatParameter : VolumeParameter<float>
    {
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public float min;

        public float max;
    }

    [Serializable]
    public partial class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    [Serializable]
    public partial class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public partial class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// OfType also matches subclasses of T, while Unity's TryGet matches only the exact
        /// component type.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public partial class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public VolumeProfile sharedProfile;
        private VolumeProfile instancedProfile;

        public VolumeProfile profile
        {
            get
            {
                // Unlike Unity, whose getter builds an empty VolumeProfile when sharedProfile is
                // null, this stub returns null then; it also makes the copy the new sharedProfile,
                // which Unity leaves unchanged.
                if (instancedProfile == null && sharedProfile != null)
                {
                    instancedProfile = Instantiate(sharedProfile);
                    instancedProfile.components = sharedProfile.components.Select(c => c != null ? Instantiate(c) : null).ToList();
                    sharedProfile = instancedProfile;
                }
                return instancedProfile;
            }
            // Unity's setter only replaces the instanced profile; this stub also overwrites
            // sharedProfile with the same value.
            set
            {
                instancedProfile = value;
                sharedProfile = value;
            }
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed partial class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(new Color(0f, 0f, 0f, 1f));
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public BoolParameter rounded = new BoolParameter(false);
    }

    public sealed partial class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public enum Light2DType
    {
        Parametric = 0,
        Freeform = 1,
        Sprite = 2,
        Point = 3,
        Global = 4
    }

    public sealed partial class Light2D : Behaviour
    {
        [SerializeField] private Light2DType m_LightType = Light2DType.Point;
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_PointLightOuterRadius = 1f;
        [SerializeField] private float m_PointLightInnerAngle = 360f;
        [SerializeField] private float m_PointLightOuterAngle = 360f;
        [SerializeField] private float m_FalloffIntensity = 0.5f;

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }
}
