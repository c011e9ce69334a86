// Stand-in for UnityEngine.UI: Mask and RectMask2D, used as raycast filters (nothing is clipped visually).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Mask : UIBehaviour
    {
        /// <summary>
        /// Held but never read here; in Unity it decides whether the mask's own Graphic is drawn.
        /// </summary>
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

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

        public RectTransform rectTransform { get { return transform as RectTransform; } }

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
