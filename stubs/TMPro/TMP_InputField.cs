// Stand-in for TextMeshPro: TMP_InputField with real text, validation, focus and events; typing is delivered through the stand-in-only TypeText.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler, ILayoutElement, IScrollHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password
        }

        public enum CharacterValidation
        {
            None,
            Digit,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            Regex,
            EmailAddress,
            CustomValidator
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public partial class SelectionEvent : UnityEvent<string> { }
        [Serializable] public partial class TextSelectionEvent : UnityEvent<string, int, int> { }
        [Serializable] public partial class TouchScreenKeyboardEvent : UnityEvent<int> { }

        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private TextSelectionEvent m_OnTextSelection = new TextSelectionEvent();
        [SerializeField] private TextSelectionEvent m_OnEndTextSelection = new TextSelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private TouchScreenKeyboardEvent m_OnTouchScreenKeyboardStatusChanged = new TouchScreenKeyboardEvent();
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private bool m_OnFocusSelectAll = true;
        [SerializeField] private bool m_ResetOnDeActivation = true;
        [SerializeField] private bool m_RestoreOriginalTextOnEscape = true;
        [SerializeField] private float m_CaretBlinkRate = 0.85f;
        [SerializeField] private int m_CaretWidth = 1;
        [SerializeField] private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] private bool m_CustomCaretColor;
        [SerializeField] private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] protected TMP_FontAsset m_GlobalFontAsset;
        [SerializeField] protected float m_GlobalPointSize = 14;

        private OnValidateInput m_OnValidateInput;
        private bool m_AllowInput;
        private bool m_WasCanceled;
        private string m_OriginalText = string.Empty;
        private int m_StringPosition;
        private int m_StringSelectPosition;

        public RectTransform textViewport { get { return m_TextViewport; } set { m_TextViewport = value; } }
        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public bool isFocused { get { return m_AllowInput; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public bool richText { get { return m_RichText; } set { m_RichText = value; } }
        public bool onFocusSelectAll { get { return m_OnFocusSelectAll; } set { m_OnFocusSelectAll = value; } }
        public bool resetOnDeActivation { get { return m_ResetOnDeActivation; } set { m_ResetOnDeActivation = value; } }
        public bool restoreOriginalTextOnEscape { get { return m_RestoreOriginalTextOnEscape; } set { m_RestoreOriginalTextOnEscape = value; } }
        public float caretBlinkRate { get { return m_CaretBlinkRate; } set { m_CaretBlinkRate = value; } }
        public int caretWidth { get { return m_CaretWidth; } set { m_CaretWidth = value; } }
        public Color caretColor { get { return m_CaretColor; } set { m_CaretColor = value; } }
        public bool customCaretColor { get { return m_CustomCaretColor; } set { m_CustomCaretColor = value; } }
        public Color selectionColor { get { return m_SelectionColor; } set { m_SelectionColor = value; } }
        public TMP_FontAsset fontAsset { get { return m_GlobalFontAsset; } set { m_GlobalFontAsset = value; if (m_TextComponent != null) m_TextComponent.font = value; } }
        public float pointSize { get { return m_GlobalPointSize; } set { m_GlobalPointSize = Math.Max(0, value); if (m_TextComponent != null) m_TextComponent.fontSize = m_GlobalPointSize; } }
        public char asteriskChar { get { return m_AsteriskChar; } set { m_AsteriskChar = value; UpdateLabel(); } }
        public bool multiLine { get { return m_LineType == LineType.MultiLineNewline || m_LineType == LineType.MultiLineSubmit; } }
        public bool wasCanceled { get { return m_WasCanceled; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }
        public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }
        public TextSelectionEvent onTextSelection { get { return m_OnTextSelection; } set { m_OnTextSelection = value; } }
        public TextSelectionEvent onEndTextSelection { get { return m_OnEndTextSelection; } set { m_OnEndTextSelection = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public TouchScreenKeyboardEvent onTouchScreenKeyboardStatusChanged { get { return m_OnTouchScreenKeyboardStatusChanged; } set { m_OnTouchScreenKeyboardStatusChanged = value; } }
        public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                {
                    text = m_Text.Substring(0, m_CharacterLimit);
                }
            }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                EnforceContentType();
            }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set
            {
                m_LineType = value;
                if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected && value != LineType.SingleLine)
                {
                    m_ContentType = ContentType.Custom;
                }
            }
        }

        public InputType inputType { get { return m_InputType; } set { m_InputType = value; SetToCustom(); } }
        public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; SetToCustom(); } }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public int caretPosition
        {
            get { return m_StringSelectPosition; }
            set { selectionAnchorPosition = value; selectionFocusPosition = value; }
        }

        public int stringPosition
        {
            get { return caretPosition; }
            set { caretPosition = value; }
        }

        public int selectionAnchorPosition
        {
            get { return m_StringPosition; }
            set { m_StringPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public int selectionFocusPosition
        {
            get { return m_StringSelectPosition; }
            set { m_StringSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public int selectionStringAnchorPosition { get { return selectionAnchorPosition; } set { selectionAnchorPosition = value; } }
        public int selectionStringFocusPosition { get { return selectionFocusPosition; } set { selectionFocusPosition = value; } }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        protected void SetText(string value, bool sendCallback = true)
        {
            if (m_Text == value)
            {
                return;
            }
            value ??= string.Empty;
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            m_Text = value;
            if (m_StringPosition > m_Text.Length)
            {
                m_StringPosition = m_Text.Length;
            }
            if (m_StringSelectPosition > m_Text.Length)
            {
                m_StringSelectPosition = m_Text.Length;
            }
            if (sendCallback)
            {
                SendOnValueChanged();
            }
            UpdateLabel();
        }

        private void SetToCustom()
        {
            if (m_ContentType == ContentType.Custom)
            {
                return;
            }
            m_ContentType = ContentType.Custom;
        }

        private void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard:
                case ContentType.Autocorrected:
                    m_InputType = m_ContentType == ContentType.Standard ? InputType.Standard : InputType.AutoCorrect;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.IntegerNumber:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Integer;
                    break;
                case ContentType.DecimalNumber:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Decimal;
                    break;
                case ContentType.Alphanumeric:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Alphanumeric;
                    break;
                case ContentType.Name:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Name;
                    break;
                case ContentType.EmailAddress:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.EmailAddress;
                    break;
                case ContentType.Password:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Password;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.Pin:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Password;
                    m_CharacterValidation = CharacterValidation.Digit;
                    break;
            }
        }

        protected virtual char Validate(string text, int pos, char ch)
        {
            if (m_CharacterValidation == CharacterValidation.None || !enabled)
            {
                return ch;
            }
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Digit:
                    return ch >= '0' && ch <= '9' ? ch : '\0';
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                {
                    var dash = pos == 0 && !text.StartsWith("-");
                    if (ch >= '0' && ch <= '9' && !(pos == 0 && text.StartsWith("-")))
                    {
                        return ch;
                    }
                    if (ch == '-' && dash)
                    {
                        return ch;
                    }
                    if (m_CharacterValidation == CharacterValidation.Decimal && (ch == '.' || ch == ',') && text.IndexOf('.') < 0 && text.IndexOf(',') < 0)
                    {
                        return ch;
                    }
                    return '\0';
                }
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                case CharacterValidation.Name:
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                case CharacterValidation.EmailAddress:
                    return char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : '\0';
                default:
                    return ch;
            }
        }

        public void TypeText(string input)
        {
            if (input == null || m_ReadOnly || !IsActive() || !IsInteractable())
            {
                return;
            }
            if (!m_AllowInput)
            {
                ActivateInputField();
            }
            foreach (var c in input)
            {
                if (!m_AllowInput)
                {
                    break;
                }
                if (c == '\b')
                {
                    Backspace();
                    continue;
                }
                if ((c == '\n' || c == '\r') && m_LineType != LineType.MultiLineNewline)
                {
                    SendOnSubmit();
                    DeactivateInputField();
                    continue;
                }
                Append(c);
            }
        }

        private void Backspace()
        {
            var min = Math.Min(m_StringPosition, m_StringSelectPosition);
            var max = Math.Max(m_StringPosition, m_StringSelectPosition);
            if (min == max)
            {
                if (min == 0)
                {
                    return;
                }
                min--;
            }
            m_Text = m_Text.Remove(min, max - min);
            m_StringPosition = m_StringSelectPosition = min;
            SendOnValueChanged();
            UpdateLabel();
        }

        private void Append(char input)
        {
            var min = Math.Min(m_StringPosition, m_StringSelectPosition);
            var max = Math.Max(m_StringPosition, m_StringSelectPosition);
            var remaining = m_Text.Remove(min, max - min);
            if (m_CharacterLimit > 0 && remaining.Length >= m_CharacterLimit)
            {
                return;
            }
            if (m_OnValidateInput != null)
            {
                input = m_OnValidateInput(remaining, min, input);
            }
            else if (m_CharacterValidation != CharacterValidation.None)
            {
                input = Validate(remaining, min, input);
            }
            if (input == '\0')
            {
                return;
            }
            m_Text = remaining.Insert(min, input.ToString());
            m_StringPosition = m_StringSelectPosition = min + 1;
            SendOnValueChanged();
            UpdateLabel();
        }

        protected void SendOnValueChanged()
        {
            UISystemProfilerApi.AddMarker("InputField.value", this);
            m_OnValueChanged?.Invoke(m_Text);
        }

        protected void SendOnEndEdit()
        {
            UISystemProfilerApi.AddMarker("InputField.onEndEdit", this);
            m_OnEndEdit?.Invoke(m_Text);
        }

        protected void SendOnSubmit()
        {
            UISystemProfilerApi.AddMarker("InputField.onSubmit", this);
            m_OnSubmit?.Invoke(m_Text);
        }

        protected void SendOnFocus()
        {
            m_OnSelect?.Invoke(m_Text);
        }

        protected void SendOnFocusLost()
        {
            m_OnDeselect?.Invoke(m_Text);
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                var shown = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
                m_TextComponent.text = shown;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        public void ActivateInputField()
        {
            if (m_TextComponent == null || !isActiveAndEnabled)
            {
                return;
            }
            if (m_AllowInput)
            {
                return;
            }
            m_AllowInput = true;
            m_WasCanceled = false;
            m_OriginalText = m_Text;
            if (m_OnFocusSelectAll)
            {
                m_StringPosition = 0;
                m_StringSelectPosition = m_Text.Length;
            }
            else
            {
                m_StringPosition = m_StringSelectPosition = m_Text.Length;
            }
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            if (m_WasCanceled && m_RestoreOriginalTextOnEscape)
            {
                text = m_OriginalText;
            }
            if (m_ResetOnDeActivation)
            {
                m_StringPosition = m_StringSelectPosition = 0;
            }
            SendOnEndEdit();
            if (clearSelection && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public void MoveTextEnd(bool shift)
        {
            var position = m_Text.Length;
            if (shift)
            {
                m_StringSelectPosition = position;
            }
            else
            {
                m_StringPosition = m_StringSelectPosition = position;
            }
        }

        public void MoveTextStart(bool shift)
        {
            if (shift)
            {
                m_StringSelectPosition = 0;
            }
            else
            {
                m_StringPosition = m_StringSelectPosition = 0;
            }
        }

        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData eventData) { }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            SendOnFocus();
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            SendOnFocusLost();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (!isFocused)
            {
                ActivateInputField();
                return;
            }
            SendOnSubmit();
            DeactivateInputField();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || !isFocused)
            {
                return;
            }
            m_WasCanceled = true;
            DeactivateInputField();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Text ??= string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        public virtual float preferredWidth { get { return m_TextComponent == null ? 0 : m_TextComponent.preferredWidth; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredHeight { get { return m_TextComponent == null ? 0 : m_TextComponent.preferredHeight; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 1; } }
    }
}
