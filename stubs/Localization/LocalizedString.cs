// Stand-in for Unity Localization: LocalizedReference, LocalizedString, LocalizedStringTable and LocalizedAsset.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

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
        private bool m_WaitForCompletion;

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

        public virtual bool WaitForCompletion { get => m_WaitForCompletion; set => m_WaitForCompletion = value; }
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

        public bool HasChangeHandler => m_ChangeHandler != null;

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

        public AsyncOperationHandle<string> GetLocalizedStringAsync() => LocalizationSettings.CompletedHandle(GetLocalizedString());

        public AsyncOperationHandle<string> GetLocalizedStringAsync(params object[] arguments) => LocalizationSettings.CompletedHandle(GetLocalizedString(arguments));

        public AsyncOperationHandle<string> GetLocalizedStringAsync(IList<object> arguments) => LocalizationSettings.CompletedHandle(GetLocalizedString(arguments));

        public int Count => m_Variables.Count;
        public ICollection<string> Keys => m_Variables.Keys;
        public ICollection<IVariable> Values => m_Variables.Values;

        public IVariable this[string name]
        {
            get => m_Variables[name];
            set
            {
                m_Variables[name] = value;
                RefreshString();
            }
        }

        public void Add(string name, IVariable variable)
        {
            m_Variables.Add(name, variable);
            if (variable is IVariableValueChanged changed)
            {
                changed.ValueChanged += OnVariableChanged;
            }
            RefreshString();
        }

        public bool Remove(string name)
        {
            if (!m_Variables.TryGetValue(name, out IVariable variable))
            {
                return false;
            }
            if (variable is IVariableValueChanged changed)
            {
                changed.ValueChanged -= OnVariableChanged;
            }
            m_Variables.Remove(name);
            RefreshString();
            return true;
        }

        public bool ContainsKey(string name) => m_Variables.ContainsKey(name);
        public bool TryGetValue(string name, out IVariable value) => m_Variables.TryGetValue(name, out value);

        public void Clear()
        {
            m_Variables.Clear();
            RefreshString();
        }

        private void OnVariableChanged(IVariable variable) => RefreshString();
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

        public AsyncOperationHandle<TTable> GetTableAsync() => LocalizationSettings.CompletedHandle(GetTable());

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
        public abstract AsyncOperationHandle<Object> LoadAssetAsObjectAsync();
    }

    [Serializable]
    public partial class LocalizedAsset<TObject> : LocalizedAssetBase where TObject : Object
    {
        public delegate void ChangeHandler(TObject value);

        private ChangeHandler m_ChangeHandler;
        private bool m_ListeningToLocale;

        public LocalizedAsset() { }

        public LocalizedAsset(TableReference tableReference, TableEntryReference entryReference)
        {
            SetReference(tableReference, entryReference);
        }

        public bool HasChangeHandler => m_ChangeHandler != null;

        public event ChangeHandler AssetChanged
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
                value(LoadAsset());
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

        private void OnSelectedLocaleChanged(Locale locale) => ForceUpdate();

        protected internal override void ForceUpdate() => m_ChangeHandler?.Invoke(LoadAsset());

        public TObject LoadAsset() => IsEmpty ? null : LocalizationSettings.AssetDatabase.GetLocalizedAsset<TObject>(TableReference, TableEntryReference, LocaleOverride);

        public AsyncOperationHandle<TObject> LoadAssetAsync() => LocalizationSettings.CompletedHandle(LoadAsset());

        public AsyncOperationHandle<T> LoadAssetAsync<T>() where T : Object => LocalizationSettings.CompletedHandle(LoadAsset() as T);

        public override AsyncOperationHandle<Object> LoadAssetAsObjectAsync() => LocalizationSettings.CompletedHandle<Object>(LoadAsset());
    }

    [Serializable]
    public partial class LocalizedSprite : LocalizedAsset<Sprite> { }

    [Serializable]
    public partial class LocalizedTexture : LocalizedAsset<Texture> { }

    [Serializable]
    public partial class LocalizedGameObject : LocalizedAsset<GameObject> { }
}

namespace UnityEngine.Localization.SmartFormat.Core.Extensions
{
    public interface ISelectorInfo
    {
        string SelectorText { get; }
        int SelectorIndex { get; }
        object CurrentValue { get; }
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    using UnityEngine.Localization.SmartFormat.Core.Extensions;

    public interface IVariable
    {
        object GetSourceValue(ISelectorInfo selector);
    }

    public interface IVariableValueChanged : IVariable
    {
        event Action<IVariable> ValueChanged;
    }

    public interface IVariableGroup
    {
        bool TryGetValue(string key, out IVariable value);
    }

    [Serializable]
    public partial class Variable<T> : IVariableValueChanged
    {
        [SerializeField]
        private T m_Value;

        public event Action<IVariable> ValueChanged;

        public T Value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    return;
                }
                m_Value = value;
                ValueChanged?.Invoke(this);
            }
        }

        public object GetSourceValue(ISelectorInfo selector) => Value;

        public override string ToString() => Value?.ToString();
    }

    [Serializable]
    public partial class IntVariable : Variable<int> { }

    [Serializable]
    public partial class FloatVariable : Variable<float> { }

    [Serializable]
    public partial class StringVariable : Variable<string> { }

    [Serializable]
    public partial class BoolVariable : Variable<bool> { }

    [Serializable]
    public partial class ObjectVariable : Variable<Object> { }
}
