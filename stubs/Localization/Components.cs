// Stand-in for Unity Localization: LocalizeStringEvent, the localization events and the property variants component.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Localization.Events;

namespace UnityEngine.Localization.Events
{
    [Serializable]
    public partial class UnityEventString : UnityEvent<string> { }

    [Serializable]
    public partial class UnityEventSprite : UnityEvent<Sprite> { }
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

        public UnityEventString OnUpdateString
        {
            get => m_UpdateString;
            set => m_UpdateString = value;
        }

        public void RefreshString()
        {
            if (m_StringReference != null)
            {
                UpdateString(m_StringReference.GetLocalizedString());
            }
        }

        public void SetTable(string tableReference)
        {
            if (m_StringReference == null)
            {
                m_StringReference = new LocalizedString();
            }
            m_StringReference.TableReference = tableReference;
        }

        public void SetEntry(string entryName)
        {
            if (m_StringReference == null)
            {
                m_StringReference = new LocalizedString();
            }
            m_StringReference.TableEntryReference = entryName;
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

    public partial class LocalizeSpriteEvent : LocalizedMonoBehaviour
    {
        [SerializeField]
        private LocalizedSprite m_AssetReference = new LocalizedSprite();
        [SerializeField]
        private UnityEventSprite m_UpdateAsset = new UnityEventSprite();

        public LocalizedSprite AssetReference
        {
            get => m_AssetReference;
            set
            {
                ClearHandler();
                m_AssetReference = value;
                if (isActiveAndEnabled)
                {
                    RegisterHandler();
                }
            }
        }

        public UnityEventSprite OnUpdateAsset
        {
            get => m_UpdateAsset;
            set => m_UpdateAsset = value;
        }

        protected virtual void OnEnable() => RegisterHandler();

        protected virtual void OnDisable() => ClearHandler();

        protected virtual void UpdateAsset(Sprite localizedAsset) => m_UpdateAsset?.Invoke(localizedAsset);

        private void RegisterHandler()
        {
            if (m_AssetReference != null && !m_AssetReference.IsEmpty)
            {
                m_AssetReference.AssetChanged += UpdateAsset;
            }
        }

        private void ClearHandler()
        {
            if (m_AssetReference != null)
            {
                m_AssetReference.AssetChanged -= UpdateAsset;
            }
        }
    }
}

namespace UnityEngine.Localization.PropertyVariants
{
    public partial class GameObjectLocalizer : MonoBehaviour
    {
        private readonly List<Object> m_TrackedObjects = new List<Object>();

        public List<Object> TrackedObjects => m_TrackedObjects;

        public ResourceManagement.AsyncOperations.AsyncOperationHandle ApplyLocaleVariant(Locale locale)
        {
            return Settings.LocalizationSettings.CompletedHandle(locale);
        }
    }
}
