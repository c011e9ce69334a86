// Stand-in for the Unity engine: 2D colliders, Rigidbody2D, Collision2D and ContactFilter2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract partial class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> Registry = new List<Collider2D>();

        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;

        protected Collider2D()
        {
            lock (Registry)
            {
                Registry.Add(this);
            }
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        public Vector2 offset
        {
            get => m_Offset;
            set => m_Offset = value;
        }

        public Rigidbody2D attachedRigidbody => gameObject == null ? null : GetComponentInParent<Rigidbody2D>(true);

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Overlapping(contactFilter));
            return results.Count;
        }

        private IEnumerable<Collider2D> Overlapping(ContactFilter2D filter)
        {
            if (!IsLiveCollider)
            {
                return Enumerable.Empty<Collider2D>();
            }
            Shape2D own = WorldShape();
            // In this stub, overlap is worked out from each collider's shape at call time, with no
            // physics step behind it, while Unity answers from its physics engine.
            return Physics2D.Candidates(filter).Where(c => c != this && Shape2D.Overlaps(own, c.WorldShape()));
        }

        internal bool IsLiveCollider => !isDestroyed && gameObject != null && gameObject.IsLive && enabled && gameObject.activeInHierarchy;

        internal float Depth => transform.position.z;

        internal Vector2 ToWorld(Vector2 local) => transform.TransformPoint(new Vector3(local.x + m_Offset.x, local.y + m_Offset.y, 0f));

        internal float ScaleRadius(float radius)
        {
            Vector3 s = transform.lossyScale;
            return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }

        internal abstract Shape2D WorldShape();
    }

    public partial class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;
        [SerializeField] private float m_EdgeRadius;

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Shape2D WorldShape()
        {
            Vector2 h = m_Size * 0.5f;
            var s = new Shape2D { Closed = true, Radius = ScaleRadius(m_EdgeRadius), Depth = Depth };
            s.Paths.Add(new[] { ToWorld(new Vector2(-h.x, -h.y)), ToWorld(new Vector2(h.x, -h.y)), ToWorld(new Vector2(h.x, h.y)), ToWorld(new Vector2(-h.x, h.y)) });
            return s;
        }
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public partial class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType;
        [SerializeField] private bool m_Simulated = true;
        [SerializeField] private bool m_UseFullKinematicContacts;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private Vector2 m_Velocity;

        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set => m_BodyType = value;
        }

        public bool simulated
        {
            get => m_Simulated;
            set => m_Simulated = value;
        }

        public bool useFullKinematicContacts
        {
            get => m_UseFullKinematicContacts;
            set => m_UseFullKinematicContacts = value;
        }

        public Vector2 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }
    }

    public partial class Collision2D
    {
        internal Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider2D collider { get; }

        public Collider2D otherCollider { get; }

        public Vector2 relativeVelocity { get; }

        public bool enabled { get; set; } = true;
    }

    public partial struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public bool useOutsideDepth;
        public LayerMask layerMask;
        public float minDepth;
        public float maxDepth;

        public static ContactFilter2D noFilter => new ContactFilter2D { useTriggers = true };

        public bool IsFilteringTrigger(Collider2D collider) => !useTriggers && collider.isTrigger;

        public bool IsFilteringLayerMask(GameObject obj) => useLayerMask && ((1 << obj.layer) & (int)layerMask) == 0;

        public bool IsFilteringDepth(GameObject obj)
        {
            if (!useDepth)
            {
                return false;
            }
            float z = obj.transform.position.z;
            float lo = Math.Min(minDepth, maxDepth), hi = Math.Max(minDepth, maxDepth);
            bool inside = z >= lo && z <= hi;
            return useOutsideDepth ? inside : !inside;
        }

        internal bool Accepts(Collider2D c) => !IsFilteringTrigger(c) && !IsFilteringLayerMask(c.gameObject) && !IsFilteringDepth(c.gameObject);
    }
}
