// Stand-in for the Unity engine: Renderer, SpriteRenderer, LineRenderer and MeshRenderer (hold their values and bounds; draw nothing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public partial class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingLayerID;
        private bool materialInstanced;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public int sortingLayerID
        {
            get => m_SortingLayerID;
            set => m_SortingLayerID = value;
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
                materialInstanced = false;
            }
        }

        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared != null && !materialInstanced)
                {
                    m_Materials[0] = new Material(shared) { name = shared.name + " (Instance)" };
                    materialInstanced = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                materialInstanced = true;
            }
        }

        public virtual Bounds bounds => TransformedBounds(LocalRect(), transform);

        /// <summary>
        /// The base Renderer and the empty MeshRenderer keep this zero rect, so their bounds shrink
        /// to a point at the transform's position, unlike Unity, where a MeshRenderer's bounds
        /// enclose its mesh.
        /// </summary>
        internal virtual (Vector2 min, Vector2 max) LocalRect() => (Vector2.zero, Vector2.zero);

        internal static Bounds TransformedBounds((Vector2 min, Vector2 max) rect, Transform t)
        {
            var corners = new[]
            {
                t.TransformPoint(new Vector3(rect.min.x, rect.min.y, 0f)), t.TransformPoint(new Vector3(rect.max.x, rect.min.y, 0f)),
                t.TransformPoint(new Vector3(rect.max.x, rect.max.y, 0f)), t.TransformPoint(new Vector3(rect.min.x, rect.max.y, 0f))
            };
            return Enclose(corners);
        }

        internal static Bounds Enclose(IList<Vector3> points)
        {
            var b = new Bounds(points[0], Vector3.zero);
            for (int i = 1; i < points.Count; i++)
            {
                b.Encapsulate(points[i]);
            }
            return b;
        }
    }

    public partial class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private bool m_FlipX;
        [SerializeField] private bool m_FlipY;
        [SerializeField] private SpriteDrawMode m_DrawMode;
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && m_DrawMode == SpriteDrawMode.Simple)
                {
                    Bounds b = value.bounds;
                    m_Size = new Vector2(b.size.x, b.size.y);
                }
            }
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public bool flipX
        {
            get => m_FlipX;
            set => m_FlipX = value;
        }

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override (Vector2 min, Vector2 max) LocalRect()
        {
            if (m_Sprite == null)
            {
                return (Vector2.zero, Vector2.zero);
            }
            Vector2 min, max;
            if (m_DrawMode == SpriteDrawMode.Simple)
            {
                Bounds b = m_Sprite.bounds;
                min = b.min;
                max = b.max;
            }
            else
            {
                Rect r = m_Sprite.rect;
                Vector2 pivot = new Vector2(r.width > 0f ? m_Sprite.pivot.x / r.width : 0.5f, r.height > 0f ? m_Sprite.pivot.y / r.height : 0.5f);
                min = new Vector2(-pivot.x * m_Size.x, -pivot.y * m_Size.y);
                max = min + m_Size;
            }
            if (m_FlipX)
            {
                (min.x, max.x) = (-max.x, -min.x);
            }
            if (m_FlipY)
            {
                (min.y, max.y) = (-max.y, -min.y);
            }
            return (min, max);
        }
    }

    public partial class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private Color m_StartColor = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private Color m_EndColor = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private bool m_UseWorldSpace = true;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                throw new IndexOutOfRangeException($"LineRenderer.GetPosition index {index} out of bounds");
            }
            return m_Positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }

        public float startWidth
        {
            get => m_StartWidth;
            set => m_StartWidth = value;
        }

        public float widthMultiplier
        {
            get => m_WidthMultiplier;
            set => m_WidthMultiplier = value;
        }

        public Color startColor
        {
            get => m_StartColor;
            set => m_StartColor = value;
        }

        public Color endColor
        {
            get => m_EndColor;
            set => m_EndColor = value;
        }

        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                var points = m_UseWorldSpace ? m_Positions : m_Positions.Select(p => transform.TransformPoint(p)).ToArray();
                Bounds b = Enclose(points);
                float half = Math.Max(m_StartWidth, m_EndWidth) * m_WidthMultiplier * 0.5f;
                b.Expand(new Vector3(half * 2f, half * 2f, 0f));
                return b;
            }
        }

        internal override (Vector2 min, Vector2 max) LocalRect()
        {
            if (m_Positions.Length == 0)
            {
                return (Vector2.zero, Vector2.zero);
            }
            Bounds b = Enclose(m_Positions);
            return (b.min, b.max);
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }
}
