// Stand-in for Unity Localization: LocalizedReference, LocalizedString, LocalizedStringTable and LocalizedAsset.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public abstract partial class LocalizedReference
    {
        [SerializeField]
        private TableReference m_TableReference;
        [SerializeField]
        private TableEntryReference m_TableEntryReference;
        [SerializeField]
        private FallbackBehavior m_FallbackState = FallbackBehavior.UseProjectSettings;
        private Locale m_LocaleOverride;

        public TableReference TableReference
        {
            get => m_TableReference;
            set
            {
                if (value.Equals(m_TableReference))
                {
                    return;
                }
                m_TableReference = value;
                ForceUpdate();
            }
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set
            {
                if (value.Equals(m_TableEntryReference))
                {
                    return;
                }
                m_TableEntryReference = value;
                ForceUpdate();
            }
        }

        public FallbackBehavior FallbackState { get => m_FallbackState; set => m_FallbackState = value; }

        public Locale LocaleOverride
        {
            get => m_LocaleOverride;
            set
            {
                if (ReferenceEquals(m_LocaleOverride, value))
                {
                    return;
                }
                m_LocaleOverride = value;
                ForceUpdate();
            }
        }
        public bool IsEmpty => TableReference.ReferenceType == TableReference.Type.Empty || TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        public void SetReference(TableReference table, TableEntryReference entry)
        {
            bool changed = !table.Equals(m_TableReference) || !entry.Equals(m_TableEntryReference);
            m_TableReference = table;
            m_TableEntryReference = entry;
            if (changed)
            {
                ForceUpdate();
            }
        }

        public override string ToString() => TableReference + "/" + TableEntryReference;

        protected internal abstract void ForceUpdate();
    }

    [Serializable]
    public partial class LocalizedString : LocalizedReference
    {
        public delegate void ChangeHandler(string value);

        private List<object> m_Arguments;
        private readonly Dictionary<string, IVariable> m_Variables = new Dictionary<string, IVariable>();
        private ChangeHandler m_ChangeHandler;
        private bool m_ListeningToLocale;

        public LocalizedString() { }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            SetReference(tableReference, entryReference);
        }

        public IList<object> Arguments
        {
            get => m_Arguments;
            set => m_Arguments = value == null ? null : new List<object>(value);
        }

        public event ChangeHandler StringChanged
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                m_ChangeHandler += value;
                if (!m_ListeningToLocale)
                {
                    m_ListeningToLocale = true;
                    LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
                }
                if (!IsEmpty)
                {
                    value(GetLocalizedString());
                }
            }
            remove
            {
                m_ChangeHandler -= value;
                if (m_ChangeHandler == null && m_ListeningToLocale)
                {
                    m_ListeningToLocale = false;
                    LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
                }
            }
        }

        private void OnSelectedLocaleChanged(Locale locale) => RefreshString();

        public bool RefreshString()
        {
            if (m_ChangeHandler == null || IsEmpty)
            {
                return false;
            }
            m_ChangeHandler(GetLocalizedString());
            return true;
        }

        protected internal override void ForceUpdate() => RefreshString();

        public string GetLocalizedString() => GetLocalizedString((IList<object>)m_Arguments);

        public string GetLocalizedString(params object[] arguments) => GetLocalizedString((IList<object>)arguments);

        public string GetLocalizedString(IList<object> arguments)
        {
            if (IsEmpty)
            {
                return string.Empty;
            }
            return LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, arguments, LocaleOverride, FallbackState, m_Variables);
        }
    }

    [Serializable]
    public abstract partial class LocalizedTable<TTable, TEntry> where TTable : DetailedLocalizationTable<TEntry> where TEntry : TableEntry
    {
        public delegate void ChangeHandler(TTable value);

        [SerializeField]
        private TableReference m_TableReference;
        private ChangeHandler m_ChangeHandler;
        private bool m_ListeningToLocale;
        private Locale m_LocaleOverride;

        public TableReference TableReference
        {
            get => m_TableReference;
            set
            {
                if (value.Equals(m_TableReference))
                {
                    return;
                }
                m_TableReference = value;
                ForceUpdate();
            }
        }

        public Locale LocaleOverride
        {
            get => m_LocaleOverride;
            set
            {
                m_LocaleOverride = value;
                ForceUpdate();
            }
        }

        public bool IsEmpty => TableReference.ReferenceType == TableReference.Type.Empty;

        public event ChangeHandler TableChanged
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                m_ChangeHandler += value;
                if (!m_ListeningToLocale)
                {
                    m_ListeningToLocale = true;
                    LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
                }
                if (!IsEmpty)
                {
                    value(GetTable());
                }
            }
            remove
            {
                m_ChangeHandler -= value;
                if (m_ChangeHandler == null && m_ListeningToLocale)
                {
                    m_ListeningToLocale = false;
                    LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
                }
            }
        }

        protected abstract TTable LoadTable(Locale locale);

        public TTable GetTable() => IsEmpty ? null : LoadTable(LocaleOverride);

        private void OnSelectedLocaleChanged(Locale locale) => ForceUpdate();

        private void ForceUpdate()
        {
            if (m_ChangeHandler != null && !IsEmpty)
            {
                m_ChangeHandler(GetTable());
            }
        }

        public override string ToString() => TableReference.ToString();
    }

    [Serializable]
    public partial class LocalizedStringTable : LocalizedTable<StringTable, StringTableEntry>
    {
        public LocalizedStringTable() { }

        public LocalizedStringTable(TableReference tableReference)
        {
            TableReference = tableReference;
        }

        protected override StringTable LoadTable(Locale locale) => LocalizationSettings.StringDatabase.GetTable(TableReference, locale);
    }

    [Serializable]
    public abstract partial class LocalizedAssetBase : LocalizedReference
    {
    }

    [Serializable]
    public partial class LocalizedAsset<TObject> : LocalizedAssetBase where TObject : Object
    {
        public delegate void ChangeHandler(TObject value);

        private ChangeHandler m_ChangeHandler;

        public LocalizedAsset() { }

        protected internal override void ForceUpdate() => m_ChangeHandler?.Invoke(LoadAsset());

        /// <summary>
        /// Always null in this stub, because its asset database returns null for every request,
        /// whereas Unity loads the asset for the selected or overridden locale.
        /// </summary>
        public TObject LoadAsset() => IsEmpty ? null : LocalizationSettings.AssetDatabase.GetLocalizedAsset<TObject>(TableReference, TableEntryReference, LocaleOverride);
    }

    [Serializable]
    public partial class LocalizedSprite : LocalizedAsset<Sprite> { }
}

namespace UnityEngine.Localization.SmartFormat.Core.Extensions
{
    /// <summary>
    /// Empty in this stub, whereas the Smart Format selector info in Unity exposes the selector
    /// text and the current value; the stub formatter passes null here.
    /// </summary>
    public interface ISelectorInfo
    {
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    using UnityEngine.Localization.SmartFormat.Core.Extensions;

    public interface IVariable
    {
        object GetSourceValue(ISelectorInfo selector);
    }
}
