// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI and TextMeshPro (text and style kept, size estimated, nothing drawn).
using System;
using System.Globalization;
using System.Text;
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
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected float m_fontSizeMin = 18;
        [SerializeField] protected float m_fontSizeMax = 72;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected FontWeight m_fontWeight = FontWeight.Regular;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_wordSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected float m_paragraphSpacing;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_parseCtrlCharacters = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected int m_maxVisibleWords = 99999;
        [SerializeField] protected int m_maxVisibleLines = 99999;
        [SerializeField] protected int m_firstVisibleCharacter;
        [SerializeField] protected int m_pageToDisplay = 1;
        [SerializeField] protected Color32 m_faceColor = new Color32(255, 255, 255, 255);
        [SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] protected float m_outlineWidth;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected bool m_isRightToLeft;
        [SerializeField] protected bool m_autoSizeTextContainer;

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

        public void SetText(string sourceText, bool syncTextInputBox)
        {
            text = sourceText;
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText == null ? null : sourceText.ToString();
        }

        public void SetText(char[] sourceText)
        {
            text = sourceText == null ? null : new string(sourceText);
        }

        public void SetCharArray(char[] sourceText)
        {
            SetText(sourceText);
        }

        public void SetText(string sourceText, float arg0)
        {
            text = FormatText(sourceText, arg0, 0, 0, 0);
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            text = FormatText(sourceText, arg0, arg1, 0, 0);
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            text = FormatText(sourceText, arg0, arg1, arg2, 0);
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3)
        {
            text = FormatText(sourceText, arg0, arg1, arg2, arg3);
        }

        private static string FormatText(string format, float arg0, float arg1, float arg2, float arg3)
        {
            if (format == null)
            {
                return null;
            }
            var args = new[] { arg0, arg1, arg2, arg3 };
            return Regex.Replace(format, @"\{(\d)(?::(\d+))?\}", m =>
            {
                var index = m.Groups[1].Value[0] - '0';
                if (index > 3)
                {
                    return m.Value;
                }
                var decimals = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
                return args[index].ToString("F" + decimals, CultureInfo.InvariantCulture);
            });
        }

        public string GetParsedText()
        {
            var t = m_text ?? string.Empty;
            return m_isRichText ? s_Tags.Replace(t, string.Empty) : t;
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

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
            set { m_sharedMaterial = value; havePropertiesChanged = true; SetMaterialDirty(); }
        }

        public virtual Material fontMaterial
        {
            get { return fontSharedMaterial; }
            set { fontSharedMaterial = value; }
        }

        public virtual Material[] fontSharedMaterials
        {
            get { return new[] { fontSharedMaterial }; }
            set { fontSharedMaterial = value != null && value.Length > 0 ? value[0] : null; }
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

        public float alpha
        {
            get { return color.a; }
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public Color32 faceColor
        {
            get { return m_faceColor; }
            set { m_faceColor = value; havePropertiesChanged = true; }
        }

        public Color32 outlineColor
        {
            get { return m_outlineColor; }
            set { m_outlineColor = value; havePropertiesChanged = true; }
        }

        public float outlineWidth
        {
            get { return m_outlineWidth; }
            set { m_outlineWidth = value; havePropertiesChanged = true; }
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

        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; havePropertiesChanged = true; } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; havePropertiesChanged = true; } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; havePropertiesChanged = true; } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; havePropertiesChanged = true; SetLayoutDirty(); } }
        public FontWeight fontWeight { get { return m_fontWeight; } set { m_fontWeight = value; havePropertiesChanged = true; } }
        public bool isUsingBold { get { return (m_fontStyle & FontStyles.Bold) != 0 || m_fontWeight >= FontWeight.Bold; } }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; havePropertiesChanged = true; SetVerticesDirty(); }
        }

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); }
            set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); havePropertiesChanged = true; }
        }

        public VerticalAlignmentOptions verticalAlignment
        {
            get { return (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00); }
            set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value); havePropertiesChanged = true; }
        }

        public float characterSpacing { get { return m_characterSpacing; } set { m_characterSpacing = value; havePropertiesChanged = true; } }
        public float wordSpacing { get { return m_wordSpacing; } set { m_wordSpacing = value; havePropertiesChanged = true; } }
        public float lineSpacing { get { return m_lineSpacing; } set { m_lineSpacing = value; havePropertiesChanged = true; } }
        public float paragraphSpacing { get { return m_paragraphSpacing; } set { m_paragraphSpacing = value; havePropertiesChanged = true; } }
        public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; havePropertiesChanged = true; SetLayoutDirty(); } }

        public TextWrappingModes textWrappingMode
        {
            get { return m_enableWordWrapping ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
            set { enableWordWrapping = value == TextWrappingModes.Normal || value == TextWrappingModes.PreserveWhitespace; }
        }

        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; havePropertiesChanged = true; } }
        public virtual Vector4 margin { get { return m_margin; } set { m_margin = value; havePropertiesChanged = true; SetLayoutDirty(); } }
        public bool richText { get { return m_isRichText; } set { m_isRichText = value; havePropertiesChanged = true; SetLayoutDirty(); } }
        public bool parseCtrlCharacters { get { return m_parseCtrlCharacters; } set { m_parseCtrlCharacters = value; havePropertiesChanged = true; } }
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; havePropertiesChanged = true; } }
        public int maxVisibleWords { get { return m_maxVisibleWords; } set { m_maxVisibleWords = value; havePropertiesChanged = true; } }
        public int maxVisibleLines { get { return m_maxVisibleLines; } set { m_maxVisibleLines = value; havePropertiesChanged = true; } }
        public int firstVisibleCharacter { get { return m_firstVisibleCharacter; } set { m_firstVisibleCharacter = value; havePropertiesChanged = true; } }
        public int pageToDisplay { get { return m_pageToDisplay; } set { m_pageToDisplay = value; havePropertiesChanged = true; } }
        public TMP_SpriteAsset spriteAsset { get { return m_spriteAsset; } set { m_spriteAsset = value; havePropertiesChanged = true; } }
        public bool isRightToLeftText { get { return m_isRightToLeft; } set { m_isRightToLeft = value; havePropertiesChanged = true; } }
        public bool autoSizeTextContainer { get { return m_autoSizeTextContainer; } set { m_autoSizeTextContainer = value; } }
        public bool havePropertiesChanged { get; set; }
        public bool isTextTruncated { get { return isTextOverflowing && m_overflowMode != TextOverflowModes.Overflow; } }

        public bool isTextOverflowing
        {
            get
            {
                var r = rectTransform != null ? rectTransform.rect : new Rect();
                var size = GetPreferredValues(m_text, r.width - m_margin.x - m_margin.z, float.PositiveInfinity);
                return size.y > r.height - m_margin.y - m_margin.w + 0.001f;
            }
        }

        public virtual float preferredWidth { get { return GetPreferredValues().x; } }
        public virtual float preferredHeight { get { return GetPreferredValues().y; } }
        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        public float renderedWidth { get { return GetRenderedValues().x; } }
        public float renderedHeight { get { return GetRenderedValues().y; } }

        public Bounds bounds { get { return textBounds; } }

        public Bounds textBounds
        {
            get
            {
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

        public Vector2 GetPreferredValues(float width, float height)
        {
            return GetPreferredValues(m_text, width, height);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var parsed = text ?? string.Empty;
            if (m_isRichText)
            {
                parsed = s_Tags.Replace(parsed, string.Empty);
            }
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
            havePropertiesChanged = false;
        }

        public virtual void UpdateMeshPadding() { }

        public override void SetNativeSize()
        {
            if (rectTransform == null)
            {
                return;
            }
            rectTransform.sizeDelta = GetPreferredValues();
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
        [SerializeField] private int m_SortingLayerID;

        public int sortingOrder
        {
            get { var r = GetComponent<Renderer>(); return r != null ? r.sortingOrder : m_SortingOrder; }
            set { m_SortingOrder = value; var r = GetComponent<Renderer>(); if (r != null) r.sortingOrder = value; }
        }

        public int sortingLayerID
        {
            get { var r = GetComponent<Renderer>(); return r != null ? r.sortingLayerID : m_SortingLayerID; }
            set { m_SortingLayerID = value; var r = GetComponent<Renderer>(); if (r != null) r.sortingLayerID = value; }
        }

        public new Renderer renderer { get { return GetComponent<Renderer>(); } }
    }
}
