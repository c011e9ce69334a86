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
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        /// <summary>
        /// Unlike in TextMeshPro, the content type here never sets the input type, line type or
        /// character validation, so only m_InputType and m_CharacterValidation, as stored, take
        /// effect.
        /// </summary>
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
        /// <summary>
        /// No caret or selection highlight is drawn in this stub, so the caret and selection
        /// settings have no visible effect, unlike in TextMeshPro.
        /// </summary>
        [SerializeField] private float m_CaretBlinkRate = 0.85f;
        [SerializeField] private int m_CaretWidth = 1;
        [SerializeField] private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] protected float m_GlobalPointSize = 14;

        private OnValidateInput m_OnValidateInput;
        private bool m_AllowInput;
        private bool m_WasCanceled;
        private string m_OriginalText = string.Empty;
        private int m_StringPosition;
        private int m_StringSelectPosition;
        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public bool isFocused { get { return m_AllowInput; } }
        public bool onFocusSelectAll { get { return m_OnFocusSelectAll; } set { m_OnFocusSelectAll = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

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
            // Assigned text is only cut to the character limit here, while TextMeshPro also runs
            // each assigned character through validation.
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
                    // Name only filters characters here, whereas TextMeshPro also changes letter
                    // case, capitalizing a letter at the start or after a space.
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                case CharacterValidation.EmailAddress:
                    // Any number of '@' characters pass here, while TextMeshPro's e-mail
                    // validation accepts only one.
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
            // A '\b' deletes the selection or the character before the caret; a line break in a
            // field that is not MultiLineNewline submits and ends editing, so the focus check
            // drops every character after it.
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
            // Focus takes effect at once here, so isFocused is true straight after the call,
            // whereas TextMeshPro defers activation to its next LateUpdate and also requires the
            // field to be interactable.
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

        /// <summary>
        /// These handlers are empty here, while in TextMeshPro the update handler reads keystrokes
        /// and dragging selects text, so pointer input never moves the caret or selection in this
        /// stub.
        /// </summary>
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
        public virtual float preferredWidth { get { return m_TextComponent == null ? 0 : m_TextComponent.preferredWidth; } }
        public virtual float preferredHeight { get { return m_TextComponent == null ? 0 : m_TextComponent.preferredHeight; } }
        public virtual int layoutPriority { get { return 1; } }
    }
}
