// Stand-in for the Unity engine: world-space 2D shape geometry behind the collider queries (containment, overlap, ray casts).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class Shape2D
    {
        public readonly List<Vector2[]> Paths = new List<Vector2[]>();
        public bool Closed;
        public float Radius;
        public float Depth;

        public static Shape2D Circle(Vector2 center, float radius, float depth = 0f)
        {
            var s = new Shape2D { Radius = Math.Abs(radius), Depth = depth };
            s.Paths.Add(new[] { center });
            return s;
        }

        public IEnumerable<(Vector2 a, Vector2 b)> Segments()
        {
            foreach (Vector2[] path in Paths)
            {
                if (path.Length == 1)
                {
                    yield return (path[0], path[0]);
                    continue;
                }
                for (int i = 0; i + 1 < path.Length; i++)
                {
                    yield return (path[i], path[i + 1]);
                }
                if (Closed && path.Length > 2)
                {
                    yield return (path[path.Length - 1], path[0]);
                }
            }
        }

        public Bounds GetBounds()
        {
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            foreach (Vector2[] path in Paths)
            {
                foreach (Vector2 p in path)
                {
                    minX = Math.Min(minX, p.x);
                    minY = Math.Min(minY, p.y);
                    maxX = Math.Max(maxX, p.x);
                    maxY = Math.Max(maxY, p.y);
                }
            }
            if (minX > maxX)
            {
                return new Bounds(new Vector3(0f, 0f, Depth), Vector3.zero);
            }
            var b = new Bounds();
            b.SetMinMax(new Vector3(minX - Radius, minY - Radius, Depth), new Vector3(maxX + Radius, maxY + Radius, Depth));
            return b;
        }

        private bool InsideArea(Vector2 p)
        {
            if (!Closed)
            {
                return false;
            }
            bool inside = false;
            foreach (Vector2[] path in Paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[i], b = path[j];
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        public bool Contains(Vector2 p)
        {
            if (InsideArea(p))
            {
                return true;
            }
            foreach (var (a, b) in Segments())
            {
                if (PointSegmentDistance(p, a, b) <= Radius + 1e-5f)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool Overlaps(Shape2D x, Shape2D y)
        {
            float reach = x.Radius + y.Radius + 1e-5f;
            foreach (var (a, b) in x.Segments())
            {
                foreach (var (c, d) in y.Segments())
                {
                    if (SegmentSegmentDistance(a, b, c, d) <= reach)
                    {
                        return true;
                    }
                }
            }
            return AnyVertexInside(x, y) || AnyVertexInside(y, x);
        }

        private static bool AnyVertexInside(Shape2D area, Shape2D other)
        {
            if (!area.Closed)
            {
                return false;
            }
            foreach (Vector2[] path in other.Paths)
            {
                if (path.Length > 0 && area.InsideArea(path[0]))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector2.zero;
            if (Contains(origin))
            {
                distance = 0f;
                normal = -dir;
                return true;
            }
            if (dir.x == 0f && dir.y == 0f)
            {
                return false;
            }
            foreach (var (a, b) in Segments())
            {
                Vector2 along = b - a;
                float len = along.magnitude;
                if (len > 0f)
                {
                    Vector2 n = new Vector2(-along.y, along.x) / len;
                    if (Radius > 0f)
                    {
                        TrySegment(origin, dir, a + n * Radius, b + n * Radius, n, ref distance, ref normal);
                        TrySegment(origin, dir, a - n * Radius, b - n * Radius, -n, ref distance, ref normal);
                    }
                    else
                    {
                        TrySegment(origin, dir, a, b, n, ref distance, ref normal);
                    }
                }
                if (Radius > 0f)
                {
                    TryCircle(origin, dir, a, Radius, ref distance, ref normal);
                    TryCircle(origin, dir, b, Radius, ref distance, ref normal);
                }
            }
            if (distance <= maxDistance)
            {
                if (Vector2.Dot(normal, dir) > 0f)
                {
                    normal = -normal;
                }
                return true;
            }
            return false;
        }

        private static void TrySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b, Vector2 n, ref float best, ref Vector2 normal)
        {
            Vector2 e = b - a;
            float denom = Cross(d, e);
            if (Math.Abs(denom) < 1e-12f)
            {
                return;
            }
            Vector2 w = a - o;
            float t = Cross(w, e) / denom;
            float u = Cross(w, d) / denom;
            if (t >= 0f && u >= -1e-6f && u <= 1f + 1e-6f && t < best)
            {
                best = t;
                normal = n;
            }
        }

        private static void TryCircle(Vector2 o, Vector2 d, Vector2 c, float r, ref float best, ref Vector2 normal)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), cc = Vector2.Dot(m, m) - r * r;
            float disc = b * b - cc;
            if (disc < 0f)
            {
                return;
            }
            float t = -b - (float)Math.Sqrt(disc);
            if (t >= 0f && t < best)
            {
                best = t;
                normal = (o + d * t - c) / r;
            }
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        public static float PointSegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len2 = Vector2.Dot(ab, ab);
            float t = len2 > 0f ? Math.Max(0f, Math.Min(1f, Vector2.Dot(p - a, ab) / len2)) : 0f;
            return (p - (a + ab * t)).magnitude;
        }

        private static float SegmentSegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
            if (((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f)))
            {
                return 0f;
            }
            return Math.Min(Math.Min(PointSegmentDistance(a, c, d), PointSegmentDistance(b, c, d)),
                Math.Min(PointSegmentDistance(c, a, b), PointSegmentDistance(d, a, b)));
        }
    }
}
