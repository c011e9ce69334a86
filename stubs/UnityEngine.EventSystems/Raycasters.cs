// Stand-in for UnityEngine.EventSystems: BaseRaycaster with its registry, PhysicsRaycaster and Physics2DRaycaster.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract partial class BaseRaycaster : UIBehaviour
    {
        /// <summary>
        /// BaseRaycaster adds itself to a static list while enabled, and the physics raycasters
        /// append scene hits to a result list.
        /// </summary>
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        private BaseRaycaster m_RootRaycaster;

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        public abstract Camera eventCamera { get; }

        public virtual int sortOrderPriority { get { return int.MinValue; } }

        public virtual int renderOrderPriority { get { return int.MinValue; } }

        public BaseRaycaster rootRaycaster
        {
            get
            {
                if (m_RootRaycaster == null)
                {
                    var raycasters = GetComponentsInParent<BaseRaycaster>();
                    m_RootRaycaster = raycasters.Length > 0 ? raycasters[raycasters.Length - 1] : this;
                }
                return m_RootRaycaster;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Raycasters.Contains(this))
            {
                s_Raycasters.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }

        public override string ToString()
        {
            return "Name: " + gameObject + "\neventCamera: " + eventCamera + "\nsortOrderPriority: " + sortOrderPriority + "\nrenderOrderPriority: " + renderOrderPriority;
        }
    }

    public partial class PhysicsRaycaster : BaseRaycaster
    {
        protected const int kNoEventMaskSet = -1;

        private Camera m_EventCamera;

        [SerializeField]
        protected LayerMask m_EventMask = kNoEventMaskSet;

        [SerializeField]
        protected int m_MaxRayIntersections = 0;

        public override Camera eventCamera
        {
            get
            {
                if (m_EventCamera == null)
                {
                    m_EventCamera = GetComponent<Camera>();
                }
                return m_EventCamera != null ? m_EventCamera : Camera.main;
            }
        }

        public LayerMask eventMask
        {
            get { return m_EventMask; }
            set { m_EventMask = value; }
        }

        /// <summary>
        /// Unity ANDs this with the event camera's culling mask; here the mask is returned on its
        /// own.
        /// </summary>
        public int finalEventMask { get { return m_EventMask; } }

        /// <summary>
        /// Empty here, so 3D colliders never report hits; Unity casts a physics ray from the event
        /// camera.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
        }
    }

    public partial class Physics2DRaycaster : PhysicsRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cam = eventCamera;
            if (cam == null)
            {
                return;
            }
            var screen = eventData.position;
            var world = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, -cam.transform.position.z));
            // Only colliders under this one world point are found; Unity instead intersects the
            // camera ray with 2D colliders.
            var hits = Physics2D.OverlapPointAll(new Vector2(world.x, world.y), finalEventMask);
            var count = 0;
            foreach (var hit in hits)
            {
                if (hit == null)
                {
                    continue;
                }
                var renderer = hit.GetComponent<SpriteRenderer>();
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.gameObject,
                    module = this,
                    distance = hit.transform.position.z - cam.transform.position.z,
                    worldPosition = new Vector3(world.x, world.y, hit.transform.position.z),
                    worldNormal = new Vector3(0f, 0f, -1f),
                    screenPosition = screen,
                    index = resultAppendList.Count,
                    sortingLayer = renderer != null ? renderer.sortingLayerID : 0,
                    sortingOrder = renderer != null ? renderer.sortingOrder : 0
                });
                count++;
                if (m_MaxRayIntersections > 0 && count >= m_MaxRayIntersections)
                {
                    break;
                }
            }
        }
    }
}
