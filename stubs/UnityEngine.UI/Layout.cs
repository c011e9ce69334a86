// Stand-in for UnityEngine.UI: layout interfaces, LayoutGroup family, LayoutElement, AspectRatioFitter and ContentSizeFitter; vertical and horizontal groups stack their children once a frame (no flexible sizes), and a content size fitter sizes its group's rectangle to the group's preferred size.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
    }

    public interface ILayoutGroup : ILayoutController { }

    public interface ILayoutSelfController : ILayoutController { }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public abstract partial class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; SetDirty(); }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; SetDirty(); }
        }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (var i = 0; i < transform.childCount; i++)
                {
                    var rect = transform.GetChild(i) as RectTransform;
                    if (rect == null || !rect.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    var ignorer = rect.GetComponent<ILayoutIgnorer>();
                    if (ignorer != null && ignorer.ignoreLayout)
                    {
                        continue;
                    }
                    list.Add(rect);
                }
                return list;
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public virtual float preferredWidth { get; protected set; }
        public virtual float preferredHeight { get; protected set; }
        public virtual int layoutPriority { get { return 0; } }
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetDirty();
        }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing = 0;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth = false;
        [SerializeField] protected bool m_ChildScaleHeight = false;
        [SerializeField] protected bool m_ReverseArrangement = false;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            var sizes = rectChildren.Select(child => ChildSize(child, axis)).ToList();
            float size = (axis == 0 ? m_Padding.horizontal : m_Padding.vertical) +
                (isVertical == (axis == 1) ? sizes.Sum() + m_Spacing * System.Math.Max(0, sizes.Count - 1) : sizes.DefaultIfEmpty(0).Max());
            if (axis == 0)
            {
                preferredWidth = size;
            }
            else
            {
                preferredHeight = size;
            }
        }

        /// <summary>
        /// Children always start at the top-left padding corner. childAlignment, reverse
        /// arrangement, child scale and flexible sizes are not applied here, unlike Unity.
        /// </summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float inner = rectTransform.rect.size[axis] - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            float pos = axis == 0 ? m_Padding.left : m_Padding.top;
            bool expand = axis == 0 ? m_ChildControlWidth && m_ChildForceExpandWidth : m_ChildControlHeight && m_ChildForceExpandHeight;
            foreach (RectTransform child in rectChildren)
            {
                float size = ChildSize(child, axis);
                if (isVertical == (axis == 1))
                {
                    SetChildAlongAxis(child, axis, pos, size);
                    pos += size + m_Spacing;
                }
                else
                {
                    SetChildAlongAxis(child, axis, pos, expand ? inner : size);
                }
            }
        }

        /// <summary>
        /// Only active LayoutElement and LayoutGroup components are asked, so an Image on the child
        /// adds nothing. With no non-negative answer, the child's current rect size is used. Unity
        /// asks every ILayoutElement, takes the larger of minimum and preferred size, and defaults
        /// to 0.
        /// </summary>
        private float ChildSize(RectTransform child, int axis) =>
            !(axis == 0 ? m_ChildControlWidth : m_ChildControlHeight) ? child.rect.size[axis] :
            child.GetComponents<UIBehaviour>().Where(c => (c is LayoutElement || c is LayoutGroup) && c.isActiveAndEnabled).Cast<ILayoutElement>()
                .OrderByDescending(e => e.layoutPriority).Select(e => axis == 0 ? e.preferredWidth : e.preferredHeight).FirstOrDefault(p => p >= 0, child.rect.size[axis]);

        private static void SetChildAlongAxis(RectTransform child, int axis, float pos, float size)
        {
            Vector2 min = child.anchorMin, max = child.anchorMax, sizeDelta = child.sizeDelta;
            min[axis] = max[axis] = axis;
            child.anchorMin = min;
            child.anchorMax = max;
            sizeDelta[axis] = size;
            child.sizeDelta = sizeDelta;
            Vector2 anchored = child.anchoredPosition;
            anchored[axis] = axis == 0 ? pos + size * child.pivot.x : -pos - size * (1 - child.pivot.y);
            child.anchoredPosition = anchored;
        }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    public partial class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout = false;
        [SerializeField] private float m_MinWidth = -1;
        [SerializeField] private float m_MinHeight = -1;
        [SerializeField] private float m_PreferredWidth = -1;
        [SerializeField] private float m_PreferredHeight = -1;
        [SerializeField] private float m_FlexibleWidth = -1;
        [SerializeField] private float m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; SetDirty(); } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; SetDirty(); } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; SetDirty(); } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; SetDirty(); } }

        protected void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            }
        }
    }

    public partial class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        /// <summary>
        /// Mode and ratio are only stored, and nothing resizes the rectangle. Unity applies the
        /// aspect mode.
        /// </summary>
        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1;
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; SetDirty(); } }

        protected void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            }
        }
    }

    public partial class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        internal void Fit(LayoutGroup group, int axis)
        {
            // MinSize does nothing here, unlike Unity, which sizes the rectangle to the layout
            // minimum.
            if (isActiveAndEnabled && (axis == 0 ? m_HorizontalFit : m_VerticalFit) == FitMode.PreferredSize)
            {
                ((RectTransform)transform).SetSizeWithCurrentAnchors((RectTransform.Axis)axis, axis == 0 ? group.preferredWidth : group.preferredHeight);
            }
        }
    }

    public partial class LayoutRebuilder
    {
        /// <summary>
        /// Marking does nothing in this stub, and layout happens only when StandInLayoutPass runs.
        /// Unity queues the layout root for a rebuild.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }

        internal static void StandInLayoutPass(IEnumerable<LayoutGroup> groups)
        {
            var active = groups.Where(g => g.IsActive()).OrderByDescending(g => Depth(g.transform)).ToList();
            var topDown = Enumerable.Reverse(active).ToList();
            active.ForEach(g => g.CalculateLayoutInputHorizontal());
            active.ForEach(g => g.GetComponent<ContentSizeFitter>()?.Fit(g, 0));
            topDown.ForEach(g => g.SetLayoutHorizontal());
            active.ForEach(g => g.CalculateLayoutInputVertical());
            active.ForEach(g => g.GetComponent<ContentSizeFitter>()?.Fit(g, 1));
            topDown.ForEach(g => g.SetLayoutVertical());
        }

        private static int Depth(Transform t) => t == null ? 0 : 1 + Depth(t.parent);
    }
}
