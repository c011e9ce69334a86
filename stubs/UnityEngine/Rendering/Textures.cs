// Stand-in for the Unity engine: Texture, Texture2D (pixels kept in memory), RenderTexture, Sprite and their enums.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        RG16 = 62,
        R8 = 63
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        BGRA32 = 20
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public partial class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width => m_Width;

        public int height => m_Height;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel { get; set; } = 1;
    }

    public partial class Texture2D : Texture
    {
        internal Color[] pixels;
        private readonly bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture dimensions must not be negative.");
            }
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            this.mipChain = mipChain;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        internal bool HasAlpha => format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.DXT1
            && format != TextureFormat.R8 && format != TextureFormat.R16 && format != TextureFormat.RG16
            && format != TextureFormat.RHalf && format != TextureFormat.RFloat && format != TextureFormat.RGHalf && format != TextureFormat.RGFloat;

        /// <summary>
        /// Colors are kept as full floats whatever the format, unlike Unity, which rounds them to
        /// the format's precision (8 bits per channel for RGBA32), so a value read back can differ
        /// there but not here; only formats without alpha get their alpha forced to 1.
        /// </summary>
        private Color Stored(Color c) => HasAlpha ? c : new Color(c.r, c.g, c.b, 1f);

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                pixels[y * m_Width + x] = Stored(color);
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return pixels[y * m_Width + x];
        }

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                return ((v % size) + size) % size;
            }
            return Math.Max(0, Math.Min(size - 1, v));
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
                }
            }
        }

        /// <summary>
        /// Empty here because pixels live only in the array; in Unity, Apply uploads the pending
        /// pixel changes to the GPU and is needed before rendering shows them.
        /// </summary>
        public void Apply()
        {
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = width;
            m_Height = height;
            this.format = format;
            pixels = new Color[width * height];
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // When no RenderTexture is active, every pixel read is transparent black in this stub,
            // unlike Unity, which then reads from the screen's back buffer.
            RenderTexture rt = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j;
                    Color c = new Color(0f, 0f, 0f, 0f);
                    if (rt != null)
                    {
                        c = x >= 0 && y >= 0 && x < rt.width && y < rt.height ? rt.ReadPixel(x, y) : c;
                    }
                    SetPixel(destX + i, destY + j, c);
                }
            }
        }
    }

    public partial class RenderTexture : Texture
    {
        private static RenderTexture activeTexture;
        private Color[] buffer;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active
        {
            get => activeTexture;
            set => activeTexture = value;
        }

        public new int width
        {
            get => m_Width;
            set
            {
                m_Width = value;
                buffer = null;
            }
        }

        public new int height
        {
            get => m_Height;
            set
            {
                m_Height = value;
                buffer = null;
            }
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool autoGenerateMips { get; set; } = true;

        public bool Create()
        {
            if (buffer == null || buffer.Length != m_Width * m_Height)
            {
                buffer = new Color[m_Width * m_Height];
            }
            return true;
        }

        public void Release() => buffer = null;

        internal void Fill(Color color)
        {
            Create();
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = color;
            }
        }

        internal Color ReadPixel(int x, int y) => buffer == null ? new Color(0f, 0f, 0f, 0f) : buffer[y * m_Width + x];
    }

    public partial class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit;
        private Vector4 m_Border;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null)
            {
                return null;
            }
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                m_Border = border,
                name = texture.name ?? string.Empty
            };
        }

        public Rect rect => m_Rect;

        public Vector2 pivot => m_Pivot;

        public float pixelsPerUnit => m_PixelsPerUnit;

        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(m_Rect.width, m_Rect.height) / m_PixelsPerUnit;
                Vector2 center = (new Vector2(m_Rect.width, m_Rect.height) * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }
    }
}
