// Stand-in for UnityEngine.UI: Mask and RectMask2D, used as raycast filters (nothing is clipped visually).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public bool showMaskGraphic { get { return m_ShowMaskGraphic; } set { m_ShowMaskGraphic = value; } }

        public Graphic graphic { get { return GetComponent<Graphic>(); } }

        public virtual bool MaskEnabled()
        {
            return IsActive() && graphic != null;
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return true;
            }
            return UIHierarchy.ContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    public partial class RectMask2D : UIBehaviour
    {
        [SerializeField] private Vector4 m_Padding;
        [SerializeField] private Vector2Int m_Softness;

        public Vector4 padding { get { return m_Padding; } set { m_Padding = value; } }

        public Vector2Int softness { get { return m_Softness; } set { m_Softness = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Rect canvasRect
        {
            get
            {
                var r = rectTransform.rect;
                return new Rect(r.x + m_Padding.x, r.y + m_Padding.y, r.width - m_Padding.x - m_Padding.z, r.height - m_Padding.y - m_Padding.w);
            }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return true;
            }
            return UIHierarchy.ContainsScreenPoint(rectTransform, sp, eventCamera, m_Padding);
        }
    }
}
