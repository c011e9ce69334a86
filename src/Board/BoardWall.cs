/*
 * Keeps a wall as a LineRenderer polyline whose positions are stored relative to the transform,
 * which sits at the wall's first point (scaledPoint), with one cell-sized BoxCollider2D per point.
 * A lone point is drawn as a fixed 38.4-unit horizontal segment and flagged as singleWall. Points
 * can be added at the nearer end, removed from either end, or the wall split at a point;
 * prepending, removing and splitting go through Rebuild, which moves the base to the new first
 * point and recreates all colliders. Texture tiling is recomputed from the total line length after
 * every change.
 */
using System;
using UnityEngine;

namespace Game.Board
{
    public class BoardWall : MonoBehaviour
    {
        public LineRenderer LineRenderer;

        private Vector3 scaledPoint;

        /// <summary>
        /// True while the wall stands for a single point; the LineRenderer then holds the fixed
        /// short segment rather than real points.
        /// </summary>
        private bool singleWall;

        private static readonly int mainTex = Shader.PropertyToID("_MainTex");

        public void SetupWall(Vector2 point)
        {
            SinglePointLine(GameBoard.ScalePoint(point));
        }

        /// <summary>
        /// Expects already scaled coordinates and rewrites the caller's array in place; e.g.
        /// (100,0),(148,0) sets the base at (100,0) and stores (0,0),(48,0).
        /// </summary>
        public void SetupWall(Vector3[] points)
        {
            var centerPoint = points[0];

            if (points.Length == 1) // single point -> leave single Wall
            {
                SinglePointLine(centerPoint);
                return;
            }

            SetBase(centerPoint);

            for (var i = 0; i < points.Length; ++i)
            {
                points[i] -= centerPoint;
            }

            LineRenderer.positionCount = points.Length;
            LineRenderer.SetPositions(points);

            NormalizeTexture(points);

            RebuildColliders(points);
        }

        private void SetBase(Vector3 point)
        {
            scaledPoint = point;
            transform.position = scaledPoint;
        }

        public void AddPoint(Vector2 point)
        {
            int n;
            Vector3[] positions;
            // A single-point wall counts as one point at the local origin, not the two segment
            // ends.
            if (singleWall)
            {
                n = 1;
                positions = new[] { Vector3.zero };
                singleWall = false;
            }
            else
            {
                n = LineRenderer.positionCount;
                positions = new Vector3[n];
                LineRenderer.GetPositions(positions);
            }

            var pointsCopy = new Vector3[n + 1];
            var newPoint = RelativePoint(point);
            // The new point goes to the nearer end, and a tie appends it. Prepending changes the
            // first point, so the base moves and everything is rebuilt; appending keeps the base
            // and adds just one collider.
            if (Vector3.Distance(positions[0], newPoint) < Vector3.Distance(positions[n - 1], newPoint))
            {
                pointsCopy[0] = newPoint;
                Array.Copy(positions, 0, pointsCopy, 1, n);
                Rebuild(pointsCopy);
            }
            else
            {
                pointsCopy[n] = newPoint;
                Array.Copy(positions, 0, pointsCopy, 0, n);
                LineRenderer.positionCount = pointsCopy.Length;
                LineRenderer.SetPositions(pointsCopy);
                AddCollider(newPoint);
                NormalizeTexture(pointsCopy);
            }
        }

        private void NormalizeTexture(System.Collections.Generic.IEnumerable<Vector3> positions)
        {
            // negativeInfinity marks that no earlier point has been seen yet, so the first
            // position adds no length.
            var lastPoint = Vector3.negativeInfinity;
            var totalDistance = 0f;
            foreach (var position in positions)
            {
                if (lastPoint.Equals(Vector3.negativeInfinity))
                {
                    lastPoint = position;
                    continue;
                }

                totalDistance += Vector3.Distance(position, lastPoint);
                lastPoint = position;
            }

            // One texture repeat per 48 units of length, e.g. the 38.4-unit single segment gives
            // 0.8.
            LineRenderer.material.SetTextureScale(mainTex, new Vector2(totalDistance / 48, 1));
        }

        private Vector3 RelativePoint(Vector2 point)
        {
            return GameBoard.ScalePoint(point) - scaledPoint;
        }
        
        private static bool PointEqual(Vector3 a, Vector3 b)
        {
            // Points within 0.05 units count as the same, which absorbs float error from the
            // scaling and offsets.
            return Vector3.Distance(a, b) <= 0.05;
        }

        public bool IsBorderPoint(Vector2 point)
        {
            var relative = RelativePoint(point);

            if (singleWall && PointEqual(relative, Vector3.zero))
            {
                return true;
            }
            
            // Only the first and last positions count as border points; inner points do not.
            var first = LineRenderer.GetPosition(0);
            var last = LineRenderer.GetPosition(LineRenderer.positionCount - 1);

            return PointEqual(first, relative) || PointEqual(last, relative);
        }

        public void RemovePoint(Vector2 point)
        {
            if (singleWall)
            {
                Destroy(gameObject);
            }
            
            if (!IsBorderPoint(point)) return;

            var relative = RelativePoint(point);
            var n = LineRenderer.positionCount;
            var firstElement = LineRenderer.GetPosition(0);
            var positions = new Vector3[n];
            LineRenderer.GetPositions(positions);
            var m = n - 1;
            var newPositions = new Vector3[m];
            // Drops the first point if it matched, otherwise the last; Rebuild then moves the base
            // onto the new first point.
            Array.Copy(positions, PointEqual(firstElement, relative) ? 1 : 0, newPositions, 0, m);
            Rebuild(newPositions);
        }

        public Vector3[] SlicePoints(Vector2 point)
        {
            // Finds the first stored point matching the given one; the wall is split there and the
            // matched point is dropped.
            var n = LineRenderer.positionCount;
            var positions = new Vector3[n];
            LineRenderer.GetPositions(positions);

            var relative = RelativePoint(point);
            int i;
            for (i = 0; i < n; ++i)
            {
                if (PointEqual(positions[i], relative))
                    break;
            }

            // separate the wall at i into to parts, 
            // the first one containing 0..i-1 and the second one containing i+1..n

            var left = new Vector3[i];
            // The left part is converted back to absolute positions for the caller; e.g. with 5
            // points split at index 2, points 0 and 1 are returned and points 3 and 4 stay in this
            // wall.
            Array.Copy(positions, left, i);
            for (var j = 0; j < left.Length; ++j)
                left[j] += scaledPoint;

            var rightLength = n - i - 1;
            var right = new Vector3[n - i - 1];
            Array.Copy(positions, i + 1, right, 0, rightLength);

            // Rebuild moves this wall's base to the first remaining point.
            Rebuild(right);
            
            return left;
        }
        
        /// <summary>
        /// Returns the stored relative positions with the base added back; a single-point wall
        /// returns only its base.
        /// </summary>
        public Vector3[] UnscaledPoints()
        {
            if (singleWall)
            {
                return new[] { scaledPoint };
            }
            
            var positions = new Vector3[LineRenderer.positionCount];
            LineRenderer.GetPositions(positions);
            for (var i = 0; i < positions.Length; ++i)
            {
                positions[i] += scaledPoint;
            }
            return positions;
        }

        private void SinglePointLine(Vector3 point)
        {
            SetBase(point);
            LineRenderer.positionCount = 2;
            singleWall = true;
            // Two points at plus and minus 19.2 make the 38.4-unit segment that shows a lone
            // point.
            var points = new[]{ new Vector3(-19.2f, 0f), new Vector3(19.2f, 0f) };
            LineRenderer.SetPositions(points);
            NormalizeTexture(points);
        }

        private void AddCollider(Vector3 newPoint)
        {
            var collider = gameObject.AddComponent<BoxCollider2D>();
            // Each collider is one grid cell in size, centered on its point in local space.
            collider.size = GameBoard.ScalePoint2D(Vector2.one);
            collider.offset = newPoint;
        }

        private void Rebuild(Vector3[] positions)
        {
            // Incoming positions are relative to the old base; each is re-expressed relative to
            // the new first point.
            var centerPoint = positions[0] + scaledPoint;
            for (var i = 0; i < positions.Length; ++i) positions[i] = positions[i] + scaledPoint - centerPoint;

            if (positions.Length == 1)
            {
                SinglePointLine(centerPoint);
                // A wall reduced to one point keeps one collider at the new origin.
                RebuildColliders(positions);
            }
            else
            {
                SetBase(centerPoint);
                LineRenderer.positionCount = positions.Length;
                LineRenderer.SetPositions(positions);
                NormalizeTexture(positions);
                RebuildColliders(positions);
            }
        }

        private void RebuildColliders(System.Collections.Generic.IEnumerable<Vector3> points)
        {
            foreach (var oldCollider in GetComponents<BoxCollider2D>())
            {
                // Destroy is deferred to the end of the frame, so old and new colliders briefly
                // exist together.
                Destroy(oldCollider);
            }

            foreach (var point in points)
            {
                AddCollider(point);
            }
        }
    }
}
