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
        [SerializeField] private bool m_UsedByEffector;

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

        public bool usedByEffector
        {
            get => m_UsedByEffector;
            set => m_UsedByEffector = value;
        }

        public Rigidbody2D attachedRigidbody => gameObject == null ? null : GetComponentInParent<Rigidbody2D>(true);

        public Bounds bounds => WorldShape().GetBounds();

        public bool OverlapPoint(Vector2 point) => WorldShape().Contains(point);

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Overlapping(contactFilter));
            return results.Count;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) => Physics2D.Fill(Overlapping(contactFilter).ToList(), results);

        public bool IsTouching(Collider2D collider) =>
            collider != null && collider != this && IsLiveCollider && collider.IsLiveCollider && Shape2D.Overlaps(WorldShape(), collider.WorldShape());

        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers) =>
            Overlapping(new ContactFilter2D { useTriggers = true, useLayerMask = true, layerMask = layerMask }).Any();

        private IEnumerable<Collider2D> Overlapping(ContactFilter2D filter)
        {
            if (!IsLiveCollider)
            {
                return Enumerable.Empty<Collider2D>();
            }
            Shape2D own = WorldShape();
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
        [SerializeField] private bool m_AutoTiling;

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        public float edgeRadius
        {
            get => m_EdgeRadius;
            set => m_EdgeRadius = Math.Max(0f, value);
        }

        public bool autoTiling
        {
            get => m_AutoTiling;
            set => m_AutoTiling = value;
        }

        internal override Shape2D WorldShape()
        {
            Vector2 h = m_Size * 0.5f;
            var s = new Shape2D { Closed = true, Radius = ScaleRadius(m_EdgeRadius), Depth = Depth };
            s.Paths.Add(new[] { ToWorld(new Vector2(-h.x, -h.y)), ToWorld(new Vector2(h.x, -h.y)), ToWorld(new Vector2(h.x, h.y)), ToWorld(new Vector2(-h.x, h.y)) });
            return s;
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius
        {
            get => m_Radius;
            set => m_Radius = Math.Max(0f, value);
        }

        internal override Shape2D WorldShape() => Shape2D.Circle(ToWorld(Vector2.zero), ScaleRadius(m_Radius), Depth);
    }

    public partial class PolygonCollider2D : Collider2D
    {
        [SerializeField] private Vector2[][] m_Paths =
        {
            new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }
        };

        public Vector2[] points
        {
            get => m_Paths.Length > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0];
            set
            {
                if (m_Paths.Length == 0)
                {
                    m_Paths = new Vector2[1][];
                }
                m_Paths[0] = (Vector2[])(value ?? new Vector2[0]).Clone();
            }
        }

        public int pathCount
        {
            get => m_Paths.Length;
            set
            {
                int old = m_Paths.Length;
                Array.Resize(ref m_Paths, Math.Max(0, value));
                for (int i = old; i < m_Paths.Length; i++)
                {
                    m_Paths[i] = new Vector2[0];
                }
            }
        }

        public int GetTotalPointCount() => m_Paths.Sum(p => p.Length);

        public Vector2[] GetPath(int index) => (Vector2[])m_Paths[index].Clone();

        public void SetPath(int index, Vector2[] points)
        {
            if (index >= m_Paths.Length)
            {
                pathCount = index + 1;
            }
            m_Paths[index] = (Vector2[])(points ?? new Vector2[0]).Clone();
        }

        public void SetPath(int index, List<Vector2> points) => SetPath(index, points?.ToArray());

        internal override Shape2D WorldShape()
        {
            var s = new Shape2D { Closed = true, Depth = Depth };
            foreach (Vector2[] path in m_Paths.Where(p => p.Length > 0))
            {
                s.Paths.Add(path.Select(ToWorld).ToArray());
            }
            return s;
        }
    }

    public partial class EdgeCollider2D : Collider2D
    {
        [SerializeField] private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        [SerializeField] private float m_EdgeRadius;

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set => m_Points = (Vector2[])(value ?? new Vector2[0]).Clone();
        }

        public int pointCount => m_Points.Length;

        public int edgeCount => Math.Max(0, m_Points.Length - 1);

        public float edgeRadius
        {
            get => m_EdgeRadius;
            set => m_EdgeRadius = Math.Max(0f, value);
        }

        public bool SetPoints(List<Vector2> points)
        {
            m_Points = points.ToArray();
            return true;
        }

        public int GetPoints(List<Vector2> points)
        {
            points.Clear();
            points.AddRange(m_Points);
            return points.Count;
        }

        public void Reset() => m_Points = new[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override Shape2D WorldShape()
        {
            var s = new Shape2D { Radius = ScaleRadius(m_EdgeRadius), Depth = Depth };
            if (m_Points.Length > 0)
            {
                s.Paths.Add(m_Points.Select(ToWorld).ToArray());
            }
            return s;
        }
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public partial class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType;
        [SerializeField] private bool m_Simulated = true;
        [SerializeField] private bool m_UseFullKinematicContacts;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private Vector2 m_Velocity;
        [SerializeField] private float m_AngularVelocity;

        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set => m_BodyType = value;
        }

        public bool isKinematic
        {
            get => m_BodyType == RigidbodyType2D.Kinematic;
            set => m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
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

        public float gravityScale
        {
            get => m_GravityScale;
            set => m_GravityScale = value;
        }

        public float mass
        {
            get => m_Mass;
            set => m_Mass = value;
        }

        public Vector2 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }

        public float angularVelocity
        {
            get => m_AngularVelocity;
            set => m_AngularVelocity = value;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        public void MovePosition(Vector2 position) => this.position = position;

        public void MoveRotation(float angle) => rotation = angle;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType == RigidbodyType2D.Dynamic && mode == ForceMode2D.Impulse && m_Mass > 0f)
            {
                m_Velocity += force / m_Mass;
            }
        }

        public int attachedColliderCount => GetAttachedColliders().Count();

        internal IEnumerable<Collider2D> GetAttachedColliders() => GetComponentsInChildren<Collider2D>(true).Where(c => c.attachedRigidbody == this);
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

        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;

        public Rigidbody2D otherRigidbody => otherCollider != null ? otherCollider.attachedRigidbody : null;

        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;

        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;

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

        public bool isFiltering => !useTriggers || useLayerMask || useDepth;

        public ContactFilter2D NoFilter() => noFilter;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        public void ClearLayerMask() => useLayerMask = false;

        public void SetDepth(float minDepth, float maxDepth)
        {
            this.minDepth = minDepth;
            this.maxDepth = maxDepth;
            useDepth = true;
        }

        public void ClearDepth() => useDepth = false;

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
