// Stand-in for UnityEngine.UI: Slider and Scrollbar with real clamped values, drag-to-value and onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public partial class SliderEvent : UnityEvent<float>
        {
        }

        /// <summary>
        /// Unlike Unity's Slider, which also moves the fill and handle rects after every change,
        /// this stub only stores the value. These two rects are read only by UpdateDrag to find the
        /// drag area.
        /// </summary>
        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers = false;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (m_MinValue == value)
                {
                    return;
                }
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue == value)
                {
                    return;
                }
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                if (m_WholeNumbers == value)
                {
                    return;
                }
                m_WholeNumbers = value;
                Set(m_Value);
            }
        }

        public virtual float value
        {
            get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get
            {
                if (Mathf.Approximately(minValue, maxValue))
                {
                    return 0f;
                }
                return Mathf.InverseLerp(minValue, maxValue, value);
            }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        private bool reverseValue { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

        private int axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected float ClampValue(float input)
        {
            var newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            return newValue;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            var newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                UISystemProfilerApi.AddMarker("Slider.value", this);
                m_OnValueChanged.Invoke(newValue);
            }
        }

        private void UpdateDrag(PointerEventData eventData)
        {
            var clickRect = m_FillRect != null && m_FillRect.parent != null ? m_FillRect.parent as RectTransform : transform as RectTransform;
            if (m_HandleRect != null && m_HandleRect.parent != null)
            {
                clickRect = m_HandleRect.parent as RectTransform;
            }
            if (clickRect == null)
            {
                return;
            }
            var corners = new Vector3[4];
            clickRect.GetWorldCorners(corners);
            var cam = UIHierarchy.EventCamera(UIHierarchy.NearestCanvas(transform));
            Vector3 min = corners[0];
            Vector3 max = corners[2];
            if (cam != null)
            {
                min = cam.WorldToScreenPoint(min);
                max = cam.WorldToScreenPoint(max);
            }
            var length = axis == 0 ? max.x - min.x : max.y - min.y;
            if (length <= 0f)
            {
                return;
            }
            // Unlike Unity, which keeps the offset between the pointer and a grabbed handle, this
            // stub maps the pointer straight to a value, so pressing on the handle can make it
            // jump. For example, a pointer 30 units into a 120-unit LeftToRight area gives 30 /
            // 120 = normalizedValue 0.25.
            var offset = axis == 0 ? eventData.position.x - min.x : eventData.position.y - min.y;
            var val = Mathf.Clamp01(offset / length);
            normalizedValue = reverseValue ? 1f - val : val;
        }

        private bool MayDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
            {
                return;
            }
            base.OnPointerDown(eventData);
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
            {
                return;
            }
            UpdateDrag(eventData);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            var step = wholeNumbers ? 1f : (maxValue - minValue) * 0.1f;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left when axis == 0:
                    Set(reverseValue ? value + step : value - step);
                    break;
                case MoveDirection.Right when axis == 0:
                    Set(reverseValue ? value - step : value + step);
                    break;
                case MoveDirection.Up when axis == 1:
                    Set(reverseValue ? value - step : value + step);
                    break;
                case MoveDirection.Down when axis == 1:
                    Set(reverseValue ? value + step : value - step);
                    break;
                default:
                    base.OnMove(eventData);
                    break;
            }
        }
    }

    public partial class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public partial class ScrollEvent : UnityEvent<float>
        {
        }
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private int m_NumberOfSteps = 0;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value
        {
            get
            {
                var val = m_Value;
                if (m_NumberOfSteps > 1)
                {
                    val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                }
                return val;
            }
            set { Set(value); }
        }

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }

        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        private void Set(float input, bool sendCallback = true)
        {
            var currentValue = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (currentValue == value)
            {
                return;
            }
            if (sendCallback)
            {
                UISystemProfilerApi.AddMarker("Scrollbar.value", this);
                m_OnValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Both drag handlers are empty in this stub, so dragging never changes a Scrollbar's
        /// value. In Unity, dragging the handle moves it along the track.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }
    }
}
