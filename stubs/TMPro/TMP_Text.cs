// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI and TextMeshPro (text and style kept, size estimated, nothing drawn).
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic, ILayoutElement
    {
        private static readonly Regex s_Tags = new Regex("<[^<>]*>", RegexOptions.Compiled);

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected float m_fontSizeMin = 18;
        [SerializeField] protected float m_fontSizeMax = 72;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected FontWeight m_fontWeight = FontWeight.Regular;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_parseCtrlCharacters = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected int m_maxVisibleWords = 99999;
        [SerializeField] protected int m_maxVisibleLines = 99999;
        [SerializeField] protected int m_pageToDisplay = 1;
        [SerializeField] protected Color32 m_faceColor = new Color32(255, 255, 255, 255);
        [SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                {
                    return;
                }
                m_text = value;
                havePropertiesChanged = true;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set
            {
                if (m_fontAsset == value)
                {
                    return;
                }
                m_fontAsset = value;
                havePropertiesChanged = true;
                SetAllDirty();
            }
        }

        public override Color color
        {
            get { return base.color; }
            set
            {
                base.color = value;
                havePropertiesChanged = true;
            }
        }

        public Color32 faceColor
        {
            get { return m_faceColor; }
            set { m_faceColor = value; havePropertiesChanged = true; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set
            {
                if (m_fontSize == value)
                {
                    return;
                }
                m_fontSize = value;
                havePropertiesChanged = true;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; havePropertiesChanged = true; SetLayoutDirty(); } }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; havePropertiesChanged = true; SetVerticesDirty(); }
        }
        public virtual Vector4 margin { get { return m_margin; } set { m_margin = value; havePropertiesChanged = true; SetLayoutDirty(); } }
        public bool havePropertiesChanged { get; set; }

        public virtual float preferredWidth { get { return GetPreferredValues().x; } }
        public virtual float preferredHeight { get { return GetPreferredValues().y; } }
        public virtual int layoutPriority { get { return 0; } }

        public Bounds textBounds
        {
            get
            {
                // The bounds come from the estimated size placed inside the rect by alignment and
                // margins, not from a generated mesh as in TextMeshPro.
                var size = GetRenderedValues();
                var r = rectTransform != null ? rectTransform.rect : new Rect();
                var h = (int)m_textAlignment & 0xFF;
                var v = (int)m_textAlignment & 0xFF00;
                var x = h == (int)HorizontalAlignmentOptions.Left ? r.xMin + m_margin.x + size.x / 2
                    : h == (int)HorizontalAlignmentOptions.Right ? r.xMax - m_margin.z - size.x / 2 : r.center.x;
                var y = v == (int)VerticalAlignmentOptions.Top ? r.yMax - m_margin.y - size.y / 2
                    : v == (int)VerticalAlignmentOptions.Bottom ? r.yMin + m_margin.w + size.y / 2 : r.center.y;
                return new Bounds(new Vector3(x, y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public Vector2 GetPreferredValues()
        {
            return GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity);
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var parsed = text ?? string.Empty;
            if (m_isRichText)
            {
                // Anything between angle brackets is dropped here, whereas TextMeshPro strips only
                // the tags it recognizes and shows unknown ones as text.
                parsed = s_Tags.Replace(parsed, string.Empty);
            }
            // Sizes are estimated from the font size alone: half of it per character and 1.2 times
            // it per line, plus the spacing percentages. TextMeshPro instead measures the font
            // asset's glyphs. The height limit is never used here. Example: size 36, no spacing
            // and "Hello" give 5 × 18 = 90 wide and 1 × 43.2 high before margins.
            var charWidth = m_fontSize * 0.5f + m_characterSpacing * 0.01f * m_fontSize;
            var lineHeight = m_fontSize * 1.2f + m_lineSpacing * 0.01f * m_fontSize;
            var maxChars = 0;
            var lines = 0;
            foreach (var line in parsed.Split('\n'))
            {
                var length = line.Length;
                if (m_enableWordWrapping && !float.IsInfinity(width) && width > 0f && length * charWidth > width)
                {
                    var perLine = Math.Max(1, (int)(width / charWidth));
                    lines += (length + perLine - 1) / perLine;
                    maxChars = Math.Max(maxChars, perLine);
                }
                else
                {
                    lines++;
                    maxChars = Math.Max(maxChars, length);
                }
            }
            if (parsed.Length == 0)
            {
                return new Vector2(m_margin.x + m_margin.z, m_margin.y + m_margin.w);
            }
            return new Vector2(maxChars * charWidth + m_margin.x + m_margin.z, lines * lineHeight + m_margin.y + m_margin.w);
        }

        public Vector2 GetRenderedValues()
        {
            return GetRenderedValues(true);
        }

        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            var r = rectTransform != null ? rectTransform.rect : new Rect();
            var width = r.width - m_margin.x - m_margin.z;
            var size = GetPreferredValues(m_text, width > 0f ? width : float.PositiveInfinity, float.PositiveInfinity);
            size.x -= m_margin.x + m_margin.z;
            size.y -= m_margin.y + m_margin.w;
            return size;
        }

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // This only clears the change flag. No mesh or text info is rebuilt, unlike
            // TextMeshPro.
            havePropertiesChanged = false;
        }
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
        public override bool raycastTarget
        {
            get { return base.raycastTarget; }
            set { base.raycastTarget = value; }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public partial class TextMeshPro : TMP_Text
    {
        [SerializeField] private int m_SortingOrder;

        public int sortingOrder
        {
            get { var r = GetComponent<Renderer>(); return r != null ? r.sortingOrder : m_SortingOrder; }
            set { m_SortingOrder = value; var r = GetComponent<Renderer>(); if (r != null) r.sortingOrder = value; }
        }
    }
}
