// Stand-in for Cinemachine 2: virtual cameras with priority, lens and blend settings, and a brain that drives its Camera from the live virtual camera.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public partial struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;

        public static LensSettings Default => new LensSettings(40f, 10f, 0.1f, 5000f, 0f);

        public LensSettings(float verticalFOV, float orthographicSize, float nearClip, float farClip, float dutch)
        {
            FieldOfView = verticalFOV;
            OrthographicSize = orthographicSize;
            NearClipPlane = nearClip;
            FarClipPlane = farClip;
            Dutch = dutch;
        }

        public static LensSettings Lerp(LensSettings a, LensSettings b, float t)
        {
            t = Mathf.Clamp01(t);
            return new LensSettings(
                Mathf.Lerp(a.FieldOfView, b.FieldOfView, t),
                Mathf.Lerp(a.OrthographicSize, b.OrthographicSize, t),
                Mathf.Lerp(a.NearClipPlane, b.NearClipPlane, t),
                Mathf.Lerp(a.FarClipPlane, b.FarClipPlane, t),
                Mathf.Lerp(a.Dutch, b.Dutch, t));
        }
    }

    [Serializable]
    public partial struct CinemachineBlendDefinition
    {
        public enum Style
        {
            Cut,
            EaseInOut,
            EaseIn,
            EaseOut,
            HardIn,
            HardOut,
            Linear,
            Custom
        }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
        }

        public float BlendTime => m_Style == Style.Cut ? 0f : m_Time;

        public float Evaluate(float t)
        {
            t = Mathf.Clamp01(t);
            switch (m_Style)
            {
                case Style.Cut: return 1f;
                case Style.EaseInOut: return t * t * (3f - 2f * t);
                case Style.EaseIn: return Mathf.Lerp(t, t * t * (3f - 2f * t), t);
                case Style.EaseOut: return Mathf.Lerp(t * t * (3f - 2f * t), t, t);
                case Style.HardIn: return t * t * t;
                case Style.HardOut: return 1f - (1f - t) * (1f - t) * (1f - t);
                // Custom also lands here and blends linearly because no curve is held, unlike
                // Cinemachine, which follows the definition's custom curve.
                default: return t;
            }
        }
    }

    public interface ICinemachineCamera
    {
    }

    public abstract partial class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        private static readonly List<CinemachineVirtualCameraBase> active = new List<CinemachineVirtualCameraBase>();
        private static long activationCounter;

        public int m_Priority = 10;
        internal long activationOrder;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        public abstract LensSettings State { get; }

        protected virtual void OnEnable()
        {
            activationOrder = ++activationCounter;
            if (!active.Contains(this))
            {
                active.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            active.Remove(this);
        }

        protected virtual void OnDestroy()
        {
            active.Remove(this);
        }

        internal static CinemachineVirtualCameraBase Highest()
        {
            CinemachineVirtualCameraBase best = null;
            foreach (var vcam in active)
            {
                if (vcam == null || !vcam.isActiveAndEnabled)
                {
                    continue;
                }

                if (best == null || vcam.m_Priority > best.m_Priority || (vcam.m_Priority == best.m_Priority && vcam.activationOrder > best.activationOrder))
                {
                    best = vcam;
                }
            }

            return best;
        }
    }

    public partial class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;

        public override LensSettings State => m_Lens;
    }

    public partial class CinemachineBrain : MonoBehaviour
    {
        public bool m_IgnoreTimeScale;
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        private CinemachineVirtualCameraBase live;
        private CinemachineBlendDefinition blend;
        private float blendElapsed;
        private Vector3 fromPosition;
        private Quaternion fromRotation;
        private LensSettings fromLens;

        public Camera OutputCamera => GetComponent<Camera>();

        private void LateUpdate()
        {
            ManualUpdate();
        }

        public void ManualUpdate()
        {
            var next = CinemachineVirtualCameraBase.Highest();
            var camera = OutputCamera;
            if (next == null)
            {
                live = null;
                return;
            }

            if (!ReferenceEquals(next, live))
            {
                bool first = live == null;
                live = next;
                blend = first ? new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0f) : m_DefaultBlend;
                blendElapsed = 0f;
                // The blend starts from a frozen snapshot of the output camera's pose and lens, so
                // later movement of the outgoing virtual camera is ignored, unlike Cinemachine,
                // which keeps updating the outgoing camera during a blend.
                fromPosition = transform.position;
                fromRotation = transform.rotation;
                fromLens = camera != null ? new LensSettings(camera.fieldOfView, camera.orthographicSize, camera.nearClipPlane, camera.farClipPlane, 0f) : live.State;
            }
            else
            {
                blendElapsed += m_IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            }

            float t = blend.BlendTime > 0 ? blend.Evaluate(blendElapsed / blend.BlendTime) : 1f;
            var target = live.transform;
            transform.position = Vector3.Lerp(fromPosition, target.position, t);
            transform.rotation = Quaternion.Slerp(fromRotation, target.rotation, t);
            // Dutch is never applied to the output rotation here, unlike Cinemachine, which rolls
            // the camera by it.
            if (camera != null)
            {
                var lens = LensSettings.Lerp(fromLens, live.State, t);
                camera.orthographicSize = lens.OrthographicSize;
                camera.fieldOfView = lens.FieldOfView;
                camera.nearClipPlane = lens.NearClipPlane;
                camera.farClipPlane = lens.FarClipPlane;
            }
        }
    }
}
