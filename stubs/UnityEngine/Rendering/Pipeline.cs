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

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
    }

    [Serializable]
    public partial class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    [Serializable]
    public partial class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState)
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

        public override float value
        {
            get => m_Value;
            set => m_Value = Math.Max(min, Math.Min(max, value));
        }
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

        public bool isDirty { get; set; }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        public bool TryGet<T>(Type type, out T component) where T : VolumeComponent
        {
            component = components.Where(type.IsInstanceOfType).OfType<T>().FirstOrDefault();
            return component != null;
        }

        public bool Has<T>() where T : VolumeComponent => components.OfType<T>().Any();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (Has<T>())
            {
                throw new InvalidOperationException("Component already exists in the volume");
            }
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.name = typeof(T).Name;
            components.Add(component);
            isDirty = true;
            return component;
        }

        public void Remove<T>() where T : VolumeComponent
        {
            components.RemoveAll(c => c is T);
            isDirty = true;
        }
    }

    public partial class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public float priority;
        public float blendDistance;
        public VolumeProfile sharedProfile;
        private VolumeProfile instancedProfile;

        public VolumeProfile profile
        {
            get
            {
                if (instancedProfile == null && sharedProfile != null)
                {
                    instancedProfile = Instantiate(sharedProfile);
                    instancedProfile.components = sharedProfile.components.Select(c => c != null ? Instantiate(c) : null).ToList();
                    sharedProfile = instancedProfile;
                }
                return instancedProfile;
            }
            set
            {
                instancedProfile = value;
                sharedProfile = value;
            }
        }

        public bool HasInstantiatedProfile() => instancedProfile != null;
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

        public bool IsActive() => active && intensity.value > 0f;
    }

    public sealed partial class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);

        public bool IsActive() => active && intensity.value > 0f;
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
        [SerializeField] private float m_PointLightInnerRadius;
        [SerializeField] private float m_PointLightOuterRadius = 1f;
        [SerializeField] private float m_PointLightInnerAngle = 360f;
        [SerializeField] private float m_PointLightOuterAngle = 360f;
        [SerializeField] private float m_FalloffIntensity = 0.5f;
        [SerializeField] private Sprite m_LightCookieSprite;

        public Light2DType lightType
        {
            get => m_LightType;
            set => m_LightType = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public float intensity
        {
            get => m_Intensity;
            set => m_Intensity = value;
        }

        public float pointLightInnerRadius
        {
            get => m_PointLightInnerRadius;
            set => m_PointLightInnerRadius = value;
        }

        public float pointLightOuterRadius
        {
            get => m_PointLightOuterRadius;
            set => m_PointLightOuterRadius = value;
        }

        public float pointLightInnerAngle
        {
            get => m_PointLightInnerAngle;
            set => m_PointLightInnerAngle = value;
        }

        public float pointLightOuterAngle
        {
            get => m_PointLightOuterAngle;
            set => m_PointLightOuterAngle = value;
        }

        public float falloffIntensity
        {
            get => m_FalloffIntensity;
            set => m_FalloffIntensity = value;
        }

        public Sprite lightCookieSprite
        {
            get => m_LightCookieSprite;
            set => m_LightCookieSprite = value;
        }
    }
}
