// Stand-in for UnityEngine.UI: Image and RawImage (values kept, nothing drawn).
namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private Type m_Type = Type.Simple;

        [SerializeField]
        private bool m_FillCenter = true;

        [SerializeField]
        private FillMethod m_FillMethod = FillMethod.Radial360;

        [SerializeField]
        private float m_FillAmount = 1f;

        [SerializeField]
        private bool m_FillClockwise = true;

        [SerializeField]
        private float m_PixelsPerUnitMultiplier = 1f;

        private Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set
            {
                if (m_OverrideSprite == value)
                {
                    return;
                }
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
        }

        public float pixelsPerUnit
        {
            get
            {
                // Divides by a fixed 100, unlike Unity, which divides by the canvas's reference
                // pixels per unit.
                var spritePixelsPerUnit = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
                return spritePixelsPerUnit / 100f;
            }
        }
        /// <summary>
        /// Uses the full sprite rect for every image type, unlike Unity, which uses the sprite's
        /// border minimum for Sliced and Tiled images.
        /// </summary>
        public virtual float preferredWidth { get { return overrideSprite == null ? 0f : overrideSprite.rect.size.x / pixelsPerUnit; } }
        public virtual float preferredHeight { get { return overrideSprite == null ? 0f : overrideSprite.rect.size.y / pixelsPerUnit; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        [SerializeField]
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value)
                {
                    return;
                }
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }
    }
}
