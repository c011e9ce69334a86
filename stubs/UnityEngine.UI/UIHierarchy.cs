// Stand-in for UnityEngine.UI: internal helpers for canvas lookup, draw order and screen-point hit tests.
namespace UnityEngine.UI
{
    internal static partial class UIHierarchy
    {
        private static readonly Vector3[] s_Corners = new Vector3[4];

        internal static Canvas NearestCanvas(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled)
                {
                    return c;
                }
            }
            return null;
        }

        internal static Canvas RootCanvas(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled)
                {
                    root = c;
                }
            }
            return root;
        }

        internal static Canvas SortingCanvas(Canvas canvas)
        {
            for (var t = canvas != null ? canvas.transform : null; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled)
                {
                    canvas = c;
                    if (c.overrideSorting)
                    {
                        break;
                    }
                }
            }
            return canvas;
        }

        internal static int Depth(Transform t)
        {
            var root = RootCanvas(t);
            var top = root != null ? root.transform : t.root;
            var count = 0;
            return Visit(top, t, ref count) ? count : -1;
        }

        private static bool Visit(Transform node, Transform target, ref int count)
        {
            if (node == target)
            {
                return true;
            }
            count++;
            for (var i = 0; i < node.childCount; i++)
            {
                if (Visit(node.GetChild(i), target, ref count))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool ContainsScreenPoint(RectTransform rt, Vector2 sp, Camera cam)
        {
            return ContainsScreenPoint(rt, sp, cam, Vector4.zero);
        }

        internal static bool ContainsScreenPoint(RectTransform rt, Vector2 sp, Camera cam, Vector4 padding)
        {
            if (rt == null)
            {
                return false;
            }
            rt.GetWorldCorners(s_Corners);
            var p = new Vector2[4];
            for (var i = 0; i < 4; i++)
            {
                var w = cam != null ? cam.WorldToScreenPoint(s_Corners[i]) : s_Corners[i];
                p[i] = new Vector2(w.x, w.y);
            }
            if (padding != Vector4.zero)
            {
                p[0] += new Vector2(padding.x, padding.y);
                p[1] += new Vector2(padding.x, -padding.w);
                p[2] += new Vector2(-padding.z, -padding.w);
                p[3] += new Vector2(-padding.z, padding.y);
            }
            var sign = 0;
            for (var i = 0; i < 4; i++)
            {
                var a = p[i];
                var b = p[(i + 1) % 4];
                var cross = (b.x - a.x) * (sp.y - a.y) - (b.y - a.y) * (sp.x - a.x);
                var s = cross > 0f ? 1 : cross < 0f ? -1 : 0;
                if (s == 0)
                {
                    continue;
                }
                if (sign == 0)
                {
                    sign = s;
                }
                else if (s != sign)
                {
                    return false;
                }
            }
            return sign != 0;
        }

        internal static Vector2 ScreenToLocal(RectTransform rt, Vector2 sp, Camera cam)
        {
            Vector3 world = new Vector3(sp.x, sp.y, rt.position.z);
            if (cam != null)
            {
                world = cam.ScreenToWorldPoint(new Vector3(sp.x, sp.y, rt.position.z - cam.transform.position.z));
            }
            var local = rt.InverseTransformPoint(world);
            return new Vector2(local.x, local.y);
        }

        internal static Camera EventCamera(Canvas canvas)
        {
            if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return null;
            }
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null)
            {
                return null;
            }
            return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
        }
    }
}
