// Stand-in for the Unity engine: Physics2D queries (point, circle, box, ray) over the live 2D colliders, RaycastHit2D and the contact messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SimulationMode2D
    {
        FixedUpdate = 0,
        Update = 1,
        Script = 2
    }

    public partial struct RaycastHit2D
    {
        private Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction, Vector2 centroid)
        {
            m_Collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.fraction = fraction;
            this.centroid = centroid;
        }

        public Vector2 point { get; set; }

        public Vector2 normal { get; set; }

        public Vector2 centroid { get; set; }

        public float distance { get; set; }

        public float fraction { get; set; }

        public Collider2D collider => m_Collider;

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        private static readonly HashSet<(Collider2D, Collider2D)> CurrentContacts = new HashSet<(Collider2D, Collider2D)>();

        public static bool queriesHitTriggers { get; set; } = true;

        public static bool queriesStartInColliders { get; set; } = true;

        public static bool autoSyncTransforms { get; set; } = true;

        public static SimulationMode2D simulationMode { get; set; } = SimulationMode2D.FixedUpdate;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        private static ContactFilter2D Filter(int layerMask, float minDepth, float maxDepth) => new ContactFilter2D
        {
            useTriggers = queriesHitTriggers,
            useLayerMask = true,
            layerMask = layerMask,
            useDepth = !float.IsNegativeInfinity(minDepth) || !float.IsPositiveInfinity(maxDepth),
            minDepth = minDepth,
            maxDepth = maxDepth
        };

        internal static IEnumerable<Collider2D> Candidates(ContactFilter2D filter)
        {
            Collider2D[] all;
            lock (Collider2D.Registry)
            {
                Collider2D.Registry.RemoveAll(c => c.isDestroyed || c.gameObject == null || c.gameObject.isDestroyed);
                all = Collider2D.Registry.ToArray();
            }
            return all.Where(c => c.IsLiveCollider && filter.Accepts(c));
        }

        internal static int Fill<T>(IList<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++)
            {
                results[i] = found[i];
            }
            return n;
        }

        private static List<Collider2D> Overlap(Shape2D query, ContactFilter2D filter) =>
            Candidates(filter).Where(c => Shape2D.Overlaps(query, c.WorldShape())).OrderBy(c => c.Depth).ToList();

        private static List<Collider2D> OverlapPointList(Vector2 point, ContactFilter2D filter) =>
            Candidates(filter).Where(c => c.WorldShape().Contains(point)).OrderBy(c => c.Depth).ToList();

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            OverlapPointList(point, Filter(layerMask, minDepth, maxDepth)).ToArray();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            Overlap(Shape2D.Circle(point, radius), Filter(layerMask, minDepth, maxDepth)).ToArray();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            Fill(Overlap(Shape2D.Circle(point, radius), Filter(layerMask, minDepth, maxDepth)), results);

        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, ContactFilter2D filter)
        {
            Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            float max = distance < 0f || float.IsNaN(distance) ? float.PositiveInfinity : distance;
            var hits = new List<(RaycastHit2D hit, float depth)>();
            foreach (Collider2D c in Candidates(filter))
            {
                Shape2D shape = c.WorldShape();
                if (!queriesStartInColliders && shape.Contains(origin))
                {
                    continue;
                }
                if (shape.Raycast(origin, dir, max, out float d, out Vector2 normal))
                {
                    Vector2 point = origin + dir * d;
                    float fraction = float.IsPositiveInfinity(max) || max == 0f ? 0f : d / max;
                    hits.Add((new RaycastHit2D(c, point, normal, d, fraction, point), c.Depth));
                }
            }
            return hits.OrderBy(h => h.hit.distance).ThenBy(h => h.depth).Select(h => h.hit).ToList();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
            Cast(origin, direction, distance, Filter(layerMask, minDepth, maxDepth)).FirstOrDefault();

        public static void StandInFixedUpdate(float step)
        {
            if (simulationMode == SimulationMode2D.FixedUpdate)
            {
                Simulate(step);
            }
        }

        public static void StandInUpdate(float deltaTime)
        {
            if (simulationMode == SimulationMode2D.Update)
            {
                Simulate(deltaTime);
            }
        }

        /// <summary>
        /// Unlike Unity's Physics2D.Simulate, which moves rigidbodies, applies gravity and resolves
        /// collisions, this stub ignores step and gravity and moves nothing. It only collects the
        /// overlapping collider pairs and sends Enter, Stay or Exit messages by comparing them with
        /// the pairs kept from the previous call, and it always returns true.
        /// </summary>
        public static bool Simulate(float step)
        {
            var pairs = new HashSet<(Collider2D, Collider2D)>();
            var live = Candidates(ContactFilter2D.noFilter).ToList();
            var bodies = live.ToDictionary(c => c, c => c.attachedRigidbody);
            var shapes = new Dictionary<Collider2D, (Shape2D shape, Bounds bounds)>();
            (Shape2D shape, Bounds bounds) ShapeOf(Collider2D c)
            {
                if (!shapes.TryGetValue(c, out var entry))
                {
                    Shape2D shape = c.WorldShape();
                    entry = (shape, shape.GetBounds());
                    shapes[c] = entry;
                }
                return entry;
            }
            foreach (Collider2D a in live.Where(c => bodies[c] != null && bodies[c].simulated))
            {
                foreach (Collider2D b in live)
                {
                    if (a == b || !Interacts(a, b, bodies[a], bodies[b]))
                    {
                        continue;
                    }
                    var (sa, ba) = ShapeOf(a);
                    var (sb, bb) = ShapeOf(b);
                    if (ba.min.x <= bb.max.x && bb.min.x <= ba.max.x && ba.min.y <= bb.max.y && bb.min.y <= ba.max.y && Shape2D.Overlaps(sa, sb))
                    {
                        pairs.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                    }
                }
            }
            var entered = pairs.Where(p => !CurrentContacts.Contains(p)).ToList();
            var stayed = pairs.Where(p => CurrentContacts.Contains(p)).ToList();
            var exited = CurrentContacts.Where(p => !pairs.Contains(p)).ToList();
            CurrentContacts.Clear();
            CurrentContacts.UnionWith(pairs);
            foreach (var p in entered)
            {
                Notify(p, "Enter");
            }
            foreach (var p in stayed)
            {
                Notify(p, "Stay");
            }
            foreach (var p in exited)
            {
                Notify(p, "Exit");
            }
            return true;
        }

        private static bool Interacts(Collider2D a, Collider2D b, Rigidbody2D ra, Rigidbody2D rb)
        {
            if ((ra == null && rb == null) || (ra != null && ra == rb) || (ra != null && !ra.simulated) || (rb != null && !rb.simulated))
            {
                return false;
            }
            if (a.isTrigger || b.isTrigger)
            {
                return true;
            }
            bool Dynamic(Rigidbody2D r) => r != null && r.bodyType == RigidbodyType2D.Dynamic;
            bool FullKinematic(Rigidbody2D r) => r != null && r.bodyType == RigidbodyType2D.Kinematic && r.useFullKinematicContacts;
            return Dynamic(ra) || Dynamic(rb) || FullKinematic(ra) || FullKinematic(rb);
        }

        private static void Notify((Collider2D a, Collider2D b) pair, string phase)
        {
            Collider2D a = pair.a, b = pair.b;
            bool trigger = a.isTrigger || b.isTrigger;
            if (trigger)
            {
                Send(a, "OnTrigger" + phase + "2D", b);
                Send(b, "OnTrigger" + phase + "2D", a);
                return;
            }
            Vector2 va = a.attachedRigidbody != null ? a.attachedRigidbody.velocity : Vector2.zero;
            Vector2 vb = b.attachedRigidbody != null ? b.attachedRigidbody.velocity : Vector2.zero;
            Send(a, "OnCollision" + phase + "2D", new Collision2D(b, a, vb - va));
            Send(b, "OnCollision" + phase + "2D", new Collision2D(a, b, va - vb));
        }

        private static void Send(Collider2D target, string message, object argument)
        {
            if (target.isDestroyed || target.gameObject == null || target.gameObject.isDestroyed)
            {
                return;
            }
            target.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D body = target.attachedRigidbody;
            if (body != null && body.gameObject != target.gameObject && !body.isDestroyed)
            {
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
