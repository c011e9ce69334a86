// Stand-in for Unity Localization: LocalizationSettings (the first read of the selected locale asks the startup selectors), the locales provider, the player-prefs locale selector and the string database.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior
    {
        UseProjectSettings,
        DontUseFallback,
        UseFallback
    }

    public enum MissingTranslationBehavior
    {
        ShowMissingTranslationMessage = 1,
        PrintWarning = 2
    }

    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
    }

    public interface IStartupLocaleSelector
    {
        Locale GetStartupLocale(ILocalesProvider availableLocales);
    }

    /// <summary>
    /// Picks the available locale whose code is stored in the player prefs under its key.
    /// </summary>
    [Serializable]
    public partial class PlayerPrefLocaleSelector : IStartupLocaleSelector
    {
        [SerializeField]
        private string m_PlayerPreferenceKey = "selected-locale";

        public string PlayerPreferenceKey { get => m_PlayerPreferenceKey; set => m_PlayerPreferenceKey = value; }

        public Locale GetStartupLocale(ILocalesProvider availableLocales)
        {
            string code = PlayerPrefs.GetString(m_PlayerPreferenceKey);
            return string.IsNullOrEmpty(code) ? null : availableLocales.Locales.Find(l => l != null && l.Identifier.Code == code);
        }
    }

    [Serializable]
    public partial class LocalesProvider : ILocalesProvider
    {
        private readonly List<Locale> m_Locales = new List<Locale>();

        public List<Locale> Locales => m_Locales;

        public Locale GetLocale(LocaleIdentifier id)
        {
            foreach (Locale locale in m_Locales)
            {
                if (locale != null && locale.Identifier.Equals(id))
                {
                    return locale;
                }
            }
            return null;
        }

        public Locale GetLocale(string code) => GetLocale(new LocaleIdentifier(code));

        public void AddLocale(Locale locale)
        {
            if (locale != null && !m_Locales.Contains(locale))
            {
                m_Locales.Add(locale);
            }
        }
    }

    public partial class LocalizationSettings : ScriptableObject
    {
        private static LocalizationSettings s_Instance;

        private readonly LocalesProvider m_AvailableLocales = new LocalesProvider();
        private readonly LocalizedStringDatabase m_StringDatabase = new LocalizedStringDatabase();
        private readonly LocalizedAssetDatabase m_AssetDatabase = new LocalizedAssetDatabase();
        private readonly List<IStartupLocaleSelector> m_StartupSelectors = new List<IStartupLocaleSelector>();
        private Locale m_SelectedLocale;
        private Locale m_ProjectLocale;
        private event Action<Locale> m_SelectedLocaleChanged;

        public static LocalizationSettings Instance
        {
            get
            {
                // Unlike Unity, which loads the project's settings asset, this stub builds a bare
                // instance and registers an 'en' locale as both project and selected locale, so
                // the startup selectors run only once the selection has been set to null.
                if (s_Instance == null)
                {
                    s_Instance = new LocalizationSettings();
                    s_Instance.name = "Localization Settings";
                    Locale english = StandInAddLocale("en");
                    s_Instance.m_ProjectLocale = english;
                    s_Instance.m_SelectedLocale = english;
                }
                return s_Instance;
            }
            set => s_Instance = value;
        }
        /// <summary>
        /// Always already complete in this stub, whereas Unity initializes asynchronously and this
        /// handle may still be pending.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => CompletedHandle(Instance);
        public static ILocalesProvider AvailableLocales => Instance.m_AvailableLocales;
        public static LocalizedStringDatabase StringDatabase => Instance.m_StringDatabase;
        public static LocalizedAssetDatabase AssetDatabase => Instance.m_AssetDatabase;

        public static Locale SelectedLocale
        {
            get => Instance.GetSelectedLocale();
            set => Instance.SetSelectedLocale(value);
        }

        public static event Action<Locale> SelectedLocaleChanged
        {
            add => Instance.m_SelectedLocaleChanged += value;
            remove => Instance.m_SelectedLocaleChanged -= value;
        }

        public ILocalesProvider GetAvailableLocales() => m_AvailableLocales;

        public List<IStartupLocaleSelector> GetStartupLocaleSelectors() => m_StartupSelectors;

        public Locale GetSelectedLocale()
        {
            for (int i = 0; m_SelectedLocale == null && i < m_StartupSelectors.Count; i++)
            {
                m_SelectedLocale = m_StartupSelectors[i].GetStartupLocale(m_AvailableLocales);
            }
            if (m_SelectedLocale == null)
            {
                m_SelectedLocale = m_ProjectLocale ?? (m_AvailableLocales.Locales.Count > 0 ? m_AvailableLocales.Locales[0] : null);
            }
            return m_SelectedLocale;
        }

        public void SetSelectedLocale(Locale locale)
        {
            if (ReferenceEquals(m_SelectedLocale, locale))
            {
                return;
            }
            m_SelectedLocale = locale;
            m_SelectedLocaleChanged?.Invoke(locale);
        }

        /// <summary>
        /// Stub-only helper with no Unity counterpart: it reuses a registered locale with this code
        /// or creates and registers one.
        /// </summary>
        public static Locale StandInAddLocale(string code)
        {
            LocalesProvider provider = Instance.m_AvailableLocales;
            Locale existing = provider.GetLocale(code);
            if (existing != null)
            {
                return existing;
            }
            Locale locale = Locale.CreateLocale(code);
            provider.AddLocale(locale);
            return locale;
        }

        /// <summary>
        /// Stub-only: the next Instance access then rebuilds settings that hold only the 'en'
        /// locale.
        /// </summary>
        public static void StandInReset()
        {
            s_Instance = null;
        }

        internal static AsyncOperationHandle<T> CompletedHandle<T>(T result)
        {
            AsyncOperationBase<T> op = new AsyncOperationBase<T>();
            op.Complete(result, true, null);
            return new AsyncOperationHandle<T>(op);
        }
    }

    public partial class LocalizedStringDatabase
    {
        private readonly Dictionary<string, SharedTableData> m_SharedData = new Dictionary<string, SharedTableData>();
        private readonly Dictionary<(string, string), StringTable> m_Tables = new Dictionary<(string, string), StringTable>();

        public TableReference DefaultTable { get; set; }
        public MissingTranslationBehavior MissingTranslationState { get; set; } = MissingTranslationBehavior.ShowMissingTranslationMessage;
        public string NoTranslationFoundMessage { get; set; } = "No translation found for '{key}' in {table.TableCollectionName}";
        public bool UseFallback { get; set; } = true;

        private TableReference Resolve(TableReference tableReference) => tableReference.ReferenceType == TableReference.Type.Empty ? DefaultTable : tableReference;

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            tableReference = Resolve(tableReference);
            if (tableReference.ReferenceType == TableReference.Type.Empty)
            {
                return null;
            }
            locale ??= LocalizationSettings.SelectedLocale;
            string code = locale != null ? locale.Identifier.Code : string.Empty;
            string collection = tableReference.Key;
            // Unlike Unity, which loads an existing table asset and yields nothing when none
            // exists, this stub creates an empty table on the first request for each collection
            // key and locale code and caches it, so a non-empty reference never gets null.
            if (!m_Tables.TryGetValue((collection, code), out StringTable table))
            {
                if (!m_SharedData.TryGetValue(collection, out SharedTableData shared))
                {
                    shared = new SharedTableData();
                    shared.TableCollectionName = tableReference.ReferenceType == TableReference.Type.Name ? collection : null;
                    shared.TableCollectionNameGuid = tableReference.TableCollectionNameGuid;
                    m_SharedData[collection] = shared;
                }
                table = new StringTable();
                table.SharedData = shared;
                table.LocaleIdentifier = locale != null ? locale.Identifier : default;
                table.name = collection + "_" + code;
                m_Tables[(collection, code)] = table;
            }
            return table;
        }

        public StringTableEntry GetTableEntry(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            bool useFallback = fallbackBehavior == FallbackBehavior.UseFallback || (fallbackBehavior == FallbackBehavior.UseProjectSettings && UseFallback);
            HashSet<Locale> visited = new HashSet<Locale>();
            Locale current = locale;
            while (true)
            {
                StringTable table = GetTable(tableReference, current);
                if (table == null)
                {
                    return null;
                }
                StringTableEntry entry = table.GetEntryFromReference(tableEntryReference);
                if (entry != null || !useFallback || current == null || !visited.Add(current))
                {
                    return entry;
                }
                FallbackLocale fallback = current.Metadata != null ? current.Metadata.GetMetadata<FallbackLocale>() : null;
                if (fallback == null || fallback.Locale == null)
                {
                    return null;
                }
                current = fallback.Locale;
            }
        }

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments, Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings)
        {
            return GetLocalizedString(tableReference, tableEntryReference, arguments, locale, fallbackBehavior, null);
        }

        internal string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments, Locale locale, FallbackBehavior fallbackBehavior, IDictionary<string, SmartFormat.PersistentVariables.IVariable> variables)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            StringTableEntry entry = GetTableEntry(tableReference, tableEntryReference, locale, fallbackBehavior);
            if (entry != null && entry.Value != null)
            {
                IFormatProvider provider = locale != null ? locale.Formatter : null;
                return entry.GetLocalizedString(provider, arguments, variables);
            }
            // When no entry or value is found, this stub ignores MissingTranslationState and
            // NoTranslationFoundMessage, which Unity uses to build its missing-translation text.
            // It returns the entry name, the shared key or the numeric id instead, or an empty
            // string.
            if (tableEntryReference.ReferenceType == TableEntryReference.Type.Name)
            {
                return tableEntryReference.Key;
            }
            if (tableEntryReference.ReferenceType == TableEntryReference.Type.Id)
            {
                StringTable table = GetTable(tableReference, locale);
                string key = table != null && table.SharedData != null ? table.SharedData.GetKey(tableEntryReference.KeyId) : null;
                return key ?? tableEntryReference.KeyId.ToString();
            }
            return string.Empty;
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments, Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings)
        {
            // Completed at once in this stub, whereas Unity's handle may still be loading.
            return LocalizationSettings.CompletedHandle(GetLocalizedString(tableReference, tableEntryReference, arguments, locale, fallbackBehavior));
        }
    }

    public partial class LocalizedAssetDatabase
    {
        public TObject GetLocalizedAsset<TObject>(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null) where TObject : Object
        {
            // Always null in this stub, whereas Unity loads the asset stored for the entry and
            // locale.
            return null;
        }
    }
}
