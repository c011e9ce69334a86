// Stand-in for Unity Localization: LocalizeStringEvent, the localization events and the property variants component.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Localization.Events;

namespace UnityEngine.Localization.Events
{
    [Serializable]
    public partial class UnityEventString : UnityEvent<string> { }
}

namespace UnityEngine.Localization.Components
{
    public abstract partial class LocalizedMonoBehaviour : MonoBehaviour
    {
    }

    public partial class LocalizeStringEvent : LocalizedMonoBehaviour
    {
        [SerializeField]
        private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField]
        private List<Object> m_FormatArguments = new List<Object>();
        [SerializeField]
        private UnityEventString m_UpdateString = new UnityEventString();
        private bool m_Subscribed;

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                ClearChangeHandler();
                m_StringReference = value;
                if (isActiveAndEnabled)
                {
                    RegisterChangeHandler();
                }
            }
        }

        protected virtual void OnEnable() => RegisterChangeHandler();

        protected virtual void OnDisable() => ClearChangeHandler();

        protected virtual void UpdateString(string value) => m_UpdateString?.Invoke(value);

        private void RegisterChangeHandler()
        {
            if (m_StringReference == null || m_Subscribed)
            {
                return;
            }
            if (m_FormatArguments.Count > 0)
            {
                m_StringReference.Arguments = m_FormatArguments.ToArray();
            }
            m_Subscribed = true;
            m_StringReference.StringChanged += UpdateString;
        }

        private void ClearChangeHandler()
        {
            if (m_StringReference != null && m_Subscribed)
            {
                m_StringReference.StringChanged -= UpdateString;
            }
            m_Subscribed = false;
        }
    }
}

namespace UnityEngine.Localization.PropertyVariants
{
    public partial class GameObjectLocalizer : MonoBehaviour
    {
    }
}
