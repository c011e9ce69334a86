// Stand-in for Unity Localization: table references, shared key data and string tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public partial struct TableReference : IEquatable<TableReference>
    {
        public enum Type
        {
            Empty,
            Guid,
            Name
        }

        private const string k_GuidTag = "GUID:";

        [SerializeField]
        private string m_TableCollectionName;

        public Type ReferenceType
        {
            get
            {
                if (string.IsNullOrEmpty(m_TableCollectionName))
                {
                    return Type.Empty;
                }
                return m_TableCollectionName.StartsWith(k_GuidTag, StringComparison.Ordinal) ? Type.Guid : Type.Name;
            }
        }

        public string TableCollectionName => ReferenceType == Type.Name ? m_TableCollectionName : null;

        public Guid TableCollectionNameGuid
        {
            get
            {
                if (ReferenceType != Type.Guid)
                {
                    return Guid.Empty;
                }
                Guid.TryParse(m_TableCollectionName.Substring(k_GuidTag.Length), out Guid guid);
                return guid;
            }
        }

        internal string Key => m_TableCollectionName ?? string.Empty;

        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
        public static implicit operator string(TableReference tableReference) => tableReference.TableCollectionName;

        public bool Equals(TableReference other) => string.Equals(Key, other.Key, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is TableReference other && Equals(other);
        public override int GetHashCode() => Key.GetHashCode();

        public override string ToString()
        {
            switch (ReferenceType)
            {
                case Type.Guid:
                    return "TableReference(" + TableCollectionNameGuid + ")";
                case Type.Name:
                    return "TableReference(" + m_TableCollectionName + ")";
                default:
                    return "TableReference(Empty)";
            }
        }
    }

    [Serializable]
    public partial struct TableEntryReference : IEquatable<TableEntryReference>
    {
        public enum Type
        {
            Empty,
            Name,
            Id
        }

        [SerializeField]
        private long m_KeyId;
        [SerializeField]
        private string m_Key;

        public Type ReferenceType => !string.IsNullOrEmpty(m_Key) ? Type.Name : m_KeyId != 0 ? Type.Id : Type.Empty;
        public long KeyId => m_KeyId;
        public string Key => m_Key;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
        public static implicit operator string(TableEntryReference entryReference) => entryReference.m_Key;

        public bool Equals(TableEntryReference other) => ReferenceType == other.ReferenceType && m_KeyId == other.m_KeyId && string.Equals(m_Key, other.m_Key, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is TableEntryReference other && Equals(other);
        public override int GetHashCode() => ReferenceType == Type.Name ? m_Key.GetHashCode() : m_KeyId.GetHashCode();

        public override string ToString()
        {
            switch (ReferenceType)
            {
                case Type.Name:
                    return "TableEntryReference(" + m_Key + ")";
                case Type.Id:
                    return "TableEntryReference(" + m_KeyId + ")";
                default:
                    return "TableEntryReference(Empty)";
            }
        }
    }

    public partial class SharedTableData : ScriptableObject
    {
        [Serializable]
        public partial class SharedTableEntry
        {
            public long Id { get; internal set; }
            public string Key { get; internal set; }
        }

        private readonly List<SharedTableEntry> m_Entries = new List<SharedTableEntry>();
        private readonly Dictionary<string, SharedTableEntry> m_ByKey = new Dictionary<string, SharedTableEntry>();
        private readonly Dictionary<long, SharedTableEntry> m_ById = new Dictionary<long, SharedTableEntry>();
        private long m_NextId = 1;

        public string TableCollectionName { get; set; }
        public Guid TableCollectionNameGuid { get; set; }

        public string GetKey(long id) => m_ById.TryGetValue(id, out SharedTableEntry entry) ? entry.Key : null;
        public long GetId(string key) => key != null && m_ByKey.TryGetValue(key, out SharedTableEntry entry) ? entry.Id : 0;

        public SharedTableEntry AddKey(string key)
        {
            if (key == null)
            {
                return null;
            }
            if (m_ByKey.TryGetValue(key, out SharedTableEntry existing))
            {
                return existing;
            }
            // Ids are handed out in order from 1 in this stub, skipping ids already taken, whereas
            // Unity's shared table data asks its key generator for large distributed ids by
            // default. For example, after AddKey("a", 1), AddKey("b") gets id 2 and the next free
            // id becomes 3.
            while (m_ById.ContainsKey(m_NextId))
            {
                m_NextId++;
            }
            return AddKey(key, m_NextId++);
        }

        public SharedTableEntry AddKey(string key, long id)
        {
            if (key == null || m_ByKey.ContainsKey(key) || m_ById.ContainsKey(id))
            {
                return null;
            }
            SharedTableEntry entry = new SharedTableEntry { Id = id, Key = key };
            m_Entries.Add(entry);
            m_ByKey[key] = entry;
            m_ById[id] = entry;
            return entry;
        }
    }

    public abstract partial class LocalizationTable : ScriptableObject
    {
        public LocaleIdentifier LocaleIdentifier { get; set; }
        public SharedTableData SharedData { get; set; }
        public string TableCollectionName => SharedData != null ? SharedData.TableCollectionName : null;
        public Metadata.MetadataCollection MetadataEntries { get; } = new Metadata.MetadataCollection();

        public long FindKeyId(string key, bool addKey) => SharedData == null ? 0 : addKey ? SharedData.AddKey(key).Id : SharedData.GetId(key);

        public override string ToString() => TableCollectionName + "(" + LocaleIdentifier + ")";
    }

    public abstract partial class TableEntry
    {
        public LocalizationTable Table { get; internal set; }
        public long KeyId { get; internal set; }
        public string Key => Table != null && Table.SharedData != null ? Table.SharedData.GetKey(KeyId) : null;
        public string LocalizedValue { get; protected set; }
        public Metadata.MetadataCollection MetadataEntries { get; } = new Metadata.MetadataCollection();
    }

    public abstract partial class DetailedLocalizationTable<TEntry> : LocalizationTable where TEntry : TableEntry
    {
        private readonly Dictionary<long, TEntry> m_Entries = new Dictionary<long, TEntry>();

        public TEntry this[long keyId]
        {
            get => m_Entries.TryGetValue(keyId, out TEntry entry) ? entry : null;
            set
            {
                if (value == null)
                {
                    m_Entries.Remove(keyId);
                    return;
                }
                value.Table = this;
                value.KeyId = keyId;
                m_Entries[keyId] = value;
            }
        }

        public abstract TEntry CreateTableEntry();

        public TEntry GetEntry(string key)
        {
            long id = FindKeyId(key, false);
            return id == 0 ? null : GetEntry(id);
        }

        public TEntry GetEntry(long keyId) => m_Entries.TryGetValue(keyId, out TEntry entry) ? entry : null;

        public TEntry GetEntryFromReference(TableEntryReference entryReference)
        {
            if (entryReference.ReferenceType == TableEntryReference.Type.Name)
            {
                return GetEntry(entryReference.Key);
            }
            return entryReference.ReferenceType == TableEntryReference.Type.Id ? GetEntry(entryReference.KeyId) : null;
        }

        protected TEntry AddEntryInternal(long keyId)
        {
            TEntry entry = GetEntry(keyId);
            if (entry == null)
            {
                entry = CreateTableEntry();
                this[keyId] = entry;
            }
            return entry;
        }
    }

    public partial class StringTableEntry : TableEntry
    {
        public string Value
        {
            get => LocalizedValue;
            set => LocalizedValue = value;
        }

        public bool IsSmart { get; set; }

        public string GetLocalizedString() => GetLocalizedString(null, null);

        public string GetLocalizedString(params object[] args) => GetLocalizedString(null, args);

        public string GetLocalizedString(IFormatProvider formatProvider, IList<object> args, IDictionary<string, IVariable> variables = null)
        {
            if (LocalizedValue == null)
            {
                return null;
            }
            formatProvider ??= (Table != null ? Table.LocaleIdentifier.CultureInfo : null) ?? CultureInfo.InvariantCulture;
            bool hasArgs = args != null && args.Count > 0;
            if (IsSmart)
            {
                // Smart strings go through the stub's small placeholder formatter rather than
                // Unity's Smart Format engine, so plural, conditional and nested formats are not
                // understood.
                return StandInFormat.Smart(LocalizedValue, formatProvider, args, variables);
            }
            if (!hasArgs)
            {
                return LocalizedValue;
            }
            try
            {
                object[] array = new object[args.Count];
                args.CopyTo(array, 0);
                return string.Format(formatProvider, LocalizedValue, array);
            }
            catch (FormatException)
            {
                return LocalizedValue;
            }
        }

        public override string ToString() => Key + "(" + KeyId + "): " + LocalizedValue;
    }

    public partial class StringTable : DetailedLocalizationTable<StringTableEntry>
    {
        public override StringTableEntry CreateTableEntry() => new StringTableEntry();

        public StringTableEntry AddEntry(string key, string localized)
        {
            StringTableEntry entry = AddEntryInternal(FindKeyId(key, true));
            entry.Value = localized;
            return entry;
        }
    }

    internal static partial class StandInFormat
    {
        private static readonly Regex s_Placeholder = new Regex(@"\{([^{}:]+)(?::([^{}]*))?\}", RegexOptions.Compiled);

        /// <summary>
        /// Only {n} or {n:spec} is replaced, with argument n, and {name} or {name:spec}, with the
        /// variable's value. For example, "{0:N2} {who}" with argument 3.5, no variable 'who' and
        /// the invariant culture gives "3.50 {who}". Unknown or out-of-range selectors stay as
        /// written, and a null value becomes empty.
        /// </summary>
        public static string Smart(string format, IFormatProvider provider, IList<object> args, IDictionary<string, IVariable> variables)
        {
            return s_Placeholder.Replace(format, match =>
            {
                string selector = match.Groups[1].Value.Trim();
                string spec = match.Groups[2].Success ? match.Groups[2].Value : null;
                object value;
                if (int.TryParse(selector, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
                {
                    if (args == null || index < 0 || index >= args.Count)
                    {
                        return match.Value;
                    }
                    value = args[index];
                }
                else if (variables != null && variables.TryGetValue(selector, out IVariable variable) && variable != null)
                {
                    value = variable.GetSourceValue(null);
                }
                else
                {
                    return match.Value;
                }
                if (value == null)
                {
                    return string.Empty;
                }
                if (spec != null && value is IFormattable formattable)
                {
                    try
                    {
                        return formattable.ToString(spec, provider);
                    }
                    catch (FormatException)
                    {
                        return value.ToString();
                    }
                }
                return Convert.ToString(value, provider);
            });
        }
    }
}
