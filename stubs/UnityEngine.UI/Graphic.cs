// Stand-in for UnityEngine.UI: Graphic and MaskableGraphic (values kept, nothing drawn, the default material blank) with the registry used by GraphicRaycaster.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour
    {
        /// <summary>
        /// Enabled graphics join a static list in OnEnable and leave it in OnDisable; Raycast then
        /// decides, per graphic, whether the components on its parents let a hit through.
        /// </summary>
        internal static readonly List<Graphic> s_Graphics = new List<Graphic>();

        [SerializeField]
        protected Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        [SerializeField]
        private Vector4 m_RaycastPadding;

        private RectTransform m_RectTransform;
        private Color m_CrossFadeColor = Color.white;

        private static Material s_DefaultUI;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null)
                {
                    s_DefaultUI = new Material((Shader)null);
                }
                return s_DefaultUI;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color.Equals(value))
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public Vector4 raycastPadding
        {
            get { return m_RaycastPadding; }
            set { m_RaycastPadding = value; }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                {
                    return;
                }
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                {
                    m_RectTransform = transform as RectTransform;
                }
                return m_RectTransform;
            }
        }

        public Canvas canvas { get { return UIHierarchy.NearestCanvas(transform); } }

        public int depth { get { return UIHierarchy.Depth(transform); } }

        public bool isDirty { get; private set; }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// These only set isDirty, which Unity's Graphic lacks; Unity queues rebuilds with its
        /// canvas update registry instead.
        /// </summary>
        public virtual void SetLayoutDirty() { isDirty = true; }
        public virtual void SetVerticesDirty() { isDirty = true; }
        public virtual void SetMaterialDirty() { isDirty = true; }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        /// <summary>
        /// Duration and time scale are ignored: the chosen channels are stored at once, whereas
        /// Unity tweens the CanvasRenderer color over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha)
            {
                return;
            }
            var c = m_CrossFadeColor;
            if (useRGB)
            {
                c.r = targetColor.r;
                c.g = targetColor.g;
                c.b = targetColor.b;
            }
            if (useAlpha)
            {
                c.a = targetColor.a;
            }
            m_CrossFadeColor = c;
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            var ignoreParentGroups = false;
            for (var t = transform; t != null; t = t.parent)
            {
                var stop = false;
                foreach (var component in t.GetComponents<Component>())
                {
                    if (component is Canvas c && c.overrideSorting)
                    {
                        stop = true;
                    }
                    else if (component is CanvasGroup group)
                    {
                        if (!group.enabled || ignoreParentGroups)
                        {
                            continue;
                        }
                        if (group.ignoreParentGroups)
                        {
                            ignoreParentGroups = true;
                        }
                        if (!group.blocksRaycasts)
                        {
                            return false;
                        }
                    }
                    else if (component is Mask mask)
                    {
                        // Only Mask and RectMask2D filter the point here; Unity asks every
                        // ICanvasRaycastFilter on the way up.
                        if (!mask.IsRaycastLocationValid(sp, eventCamera))
                        {
                            return false;
                        }
                    }
                    else if (component is RectMask2D rectMask)
                    {
                        if (!rectMask.IsRaycastLocationValid(sp, eventCamera))
                        {
                            return false;
                        }
                    }
                }
                if (stop)
                {
                    break;
                }
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Graphics.Contains(this))
            {
                s_Graphics.Add(this);
            }
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            s_Graphics.Remove(this);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetLayoutDirty();
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
        public partial class CullStateChangedEvent : UnityEvent<bool>
        {
        }

        /// <summary>
        /// Unity also exposes maskable and onCullStateChanged and performs stencil masking and
        /// culling; here only the fields exist.
        /// </summary>
        [SerializeField]
        private bool m_Maskable = true;

        [SerializeField]
        private CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
    }
}
