// Stand-in for TextMeshPro: TMP_Dropdown with real options, value and onValueChanged; shown, it lists its options below it, each a toggle that a click chooses, on a canvas above the others.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public partial class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            [SerializeField] private Color m_Color = Color.white;

            public OptionData() { }

            public OptionData(string text) { this.text = text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        [Serializable]
        public partial class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

            public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int>
        {
        }
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField] private float m_AlphaFadeSpeed = 0.15f;
        [SerializeField] private bool m_MultiSelect;

        private bool m_Expanded;
        private GameObject m_Dropdown;
        public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value); }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int value, bool sendCallback = true)
        {
            // This stub returns early on an unchanged value or an empty list even outside play
            // mode, while TextMeshPro applies that early return only while the application is
            // playing.
            if (value == m_Value || options.Count == 0)
            {
                return;
            }
            m_Value = m_MultiSelect ? value : Mathf.Clamp(value, m_Placeholder != null ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                UISystemProfilerApi.AddMarker("Dropdown.value", this);
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            var data = new OptionData();
            if (options.Count > 0 && m_Value >= 0)
            {
                data = options[Mathf.Clamp(m_Value, 0, options.Count - 1)];
            }
            if (m_CaptionText != null)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
            }
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data?.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = options.Count == 0 || m_Value == -1;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
            {
                this.options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = m_Placeholder != null ? -1 : 0;
            RefreshShownValue();
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Expanded)
            {
                return;
            }
            m_Expanded = true;
            // The list is built from scratch rather than copied from a template as in TextMeshPro:
            // each item gets only an Image and a Toggle, so the option text appears only in the
            // object's name, and no blocker is created, so a click outside the list does not close
            // it.
            m_Dropdown = new GameObject("Dropdown List", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            m_Dropdown.transform.SetParent(transform, false);
            m_Dropdown.layer = gameObject.layer;
            var canvas = m_Dropdown.GetComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 30000;
            var size = ((RectTransform)transform).rect.size;
            for (var i = 0; i < options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + options[i].text, typeof(RectTransform), typeof(Image), typeof(Toggle));
                item.transform.SetParent(m_Dropdown.transform, false);
                item.layer = gameObject.layer;
                var rect = (RectTransform)item.transform;
                rect.sizeDelta = size;
                rect.anchoredPosition = new Vector2(0f, -(i + 1) * size.y);
                var toggle = item.GetComponent<Toggle>();
                toggle.targetGraphic = item.GetComponent<Image>();
                toggle.SetIsOnWithoutNotify(i == m_Value);
                var index = i;
                toggle.onValueChanged.AddListener(_ => OnSelectItem(index));
            }
        }

        private void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        public void Hide()
        {
            m_Expanded = false;
            if (m_Dropdown != null)
            {
                // The list is destroyed at once, whereas TextMeshPro fades it out over
                // m_AlphaFadeSpeed before destroying it; this stub never reads that field.
                Destroy(m_Dropdown);
            }
            if (IsActive())
            {
                Select();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            Hide();
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            m_Expanded = false;
            if (m_Dropdown != null)
            {
                Destroy(m_Dropdown);
            }
            base.OnDisable();
        }
    }
}
