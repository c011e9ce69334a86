// Stand-in for UnityEngine.UI: GraphicRaycaster, real hit tests of the raycast-target graphics of its canvas at a point on the screen.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects
        {
            None = 0,
            TwoD = 1,
            ThreeD = 2,
            All = 3
        }

        /// <summary>
        /// Raycast never reads these three settings in this stub. So graphics facing away from the
        /// camera are still hit, and no 2D or 3D physics objects block the ray. Unity applies
        /// ignoreReversedGraphics, blockingObjects and blockingMask.
        /// </summary>
        [SerializeField] private bool m_IgnoreReversedGraphics = true;
        [SerializeField] private BlockingObjects m_BlockingObjects = BlockingObjects.None;
        [SerializeField] protected LayerMask m_BlockingMask = -1;

        private Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override Camera eventCamera { get { return UIHierarchy.EventCamera(canvas); } }

        public override int sortOrderPriority
        {
            get
            {
                var c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? UIHierarchy.SortingCanvas(c).sortingOrder : base.sortOrderPriority;
            }
        }

        public override int renderOrderPriority
        {
            get
            {
                var c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.transform.root.GetSiblingIndex() : base.renderOrderPriority;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null || !c.isActiveAndEnabled)
            {
                return;
            }
            var cam = eventCamera;
            var position = eventData.position;
            if (position.x < 0f || position.y < 0f || position.x > Screen.width || position.y > Screen.height)
            {
                return;
            }
            var hits = new List<Graphic>();
            foreach (var graphic in Graphic.s_Graphics.ToArray())
            {
                if (graphic == null || !graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.canvas != c)
                {
                    continue;
                }
                if (!UIHierarchy.ContainsScreenPoint(graphic.rectTransform, position, cam, graphic.raycastPadding))
                {
                    continue;
                }
                if (graphic.Raycast(position, cam))
                {
                    hits.Add(graphic);
                }
            }
            var depths = new Dictionary<Graphic, int>();
            foreach (var graphic in hits)
            {
                depths[graphic] = graphic.depth;
            }
            hits.Sort((g1, g2) => depths[g2].CompareTo(depths[g1]));
            var sorting = UIHierarchy.SortingCanvas(c);
            foreach (var graphic in hits)
            {
                var go = graphic.gameObject;
                var distance = 0f;
                var worldPosition = Vector3.zero;
                if (cam != null)
                {
                    var forward = cam.transform.forward;
                    var planePoint = graphic.rectTransform.position;
                    var normal = graphic.rectTransform.forward;
                    var ray = cam.ScreenPointToRay(new Vector3(position.x, position.y, 0f));
                    var denom = Vector3.Dot(normal, ray.direction);
                    distance = Mathf.Approximately(denom, 0f) ? 0f : Vector3.Dot(normal, planePoint - ray.origin) / denom;
                    if (distance < 0f)
                    {
                        continue;
                    }
                    worldPosition = ray.origin + ray.direction * distance;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = go,
                    module = this,
                    distance = distance,
                    screenPosition = position,
                    worldPosition = worldPosition,
                    worldNormal = -graphic.rectTransform.forward,
                    index = resultAppendList.Count,
                    depth = depths[graphic],
                    sortingLayer = sorting.sortingLayerID,
                    sortingOrder = sorting.sortingOrder
                });
            }
        }
    }
}
