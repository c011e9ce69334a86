// Stand-in for Unity Localization: Locale, LocaleIdentifier and the Metadata types.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Localization.Metadata;

namespace UnityEngine.Localization
{
    [Serializable]
    public partial struct LocaleIdentifier : IEquatable<LocaleIdentifier>, IComparable<LocaleIdentifier>
    {
        [SerializeField]
        private string m_Code;
        private CultureInfo m_CultureInfo;

        public LocaleIdentifier(string code)
        {
            m_Code = code ?? string.Empty;
            m_CultureInfo = null;
        }

        public string Code => m_Code ?? string.Empty;

        public CultureInfo CultureInfo
        {
            get
            {
                if (m_CultureInfo == null && !string.IsNullOrEmpty(m_Code))
                {
                    try
                    {
                        m_CultureInfo = CultureInfo.GetCultureInfo(m_Code);
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
                return m_CultureInfo;
            }
        }

        public bool Equals(LocaleIdentifier other) => string.Equals(Code, other.Code, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => Code.GetHashCode();
        public int CompareTo(LocaleIdentifier other) => string.CompareOrdinal(ToString(), other.ToString());

        public override string ToString()
        {
            CultureInfo culture = CultureInfo;
            return culture != null && !string.IsNullOrEmpty(culture.EnglishName) ? culture.EnglishName + " (" + Code + ")" : Code;
        }
    }

    public partial class Locale : ScriptableObject, IEquatable<Locale>, IComparable<Locale>
    {
        [SerializeField]
        private LocaleIdentifier m_Identifier;
        [SerializeField]
        private string m_LocaleName;
        [SerializeField]
        private MetadataCollection m_Metadata = new MetadataCollection();

        public LocaleIdentifier Identifier { get => m_Identifier; set => m_Identifier = value; }
        public MetadataCollection Metadata { get => m_Metadata; set => m_Metadata = value; }
        public virtual IFormatProvider Formatter => Identifier.CultureInfo ?? CultureInfo.InvariantCulture;

        public string LocaleName
        {
            get => !string.IsNullOrEmpty(m_LocaleName) ? m_LocaleName : name;
            set => m_LocaleName = value;
        }

        public static Locale CreateLocale(string code) => CreateLocale(new LocaleIdentifier(code));

        public static Locale CreateLocale(LocaleIdentifier identifier)
        {
            // Built with new here, where the Localization package creates the Locale through
            // ScriptableObject.CreateInstance.
            Locale locale = new Locale();
            locale.m_Identifier = identifier;
            locale.name = identifier.ToString();
            return locale;
        }

        public bool Equals(Locale other) => !ReferenceEquals(other, null) && Identifier.Equals(other.Identifier) && LocaleName == other.LocaleName;
        public int CompareTo(Locale other) => ReferenceEquals(other, null) ? 1 : string.CompareOrdinal(LocaleName, other.LocaleName);
        public override string ToString() => LocaleName;
    }
}

namespace UnityEngine.Localization.Metadata
{
    public interface IMetadata
    {
    }

    [Flags]
    public enum MetadataType
    {
        Locale = 1,
        SharedTableData = 2,
        StringTable = 4,
        AssetTable = 8,
        StringTableEntry = 16,
        AssetTableEntry = 32,
        SharedStringTableEntry = 64,
        SharedAssetTableEntry = 128,
        LocalizationSettings = 256,
        All = 511
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class MetadataAttribute : Attribute
    {
        public bool AllowMultiple { get; set; } = true;
        public MetadataType AllowedTypes { get; set; } = MetadataType.All;
    }

    [Serializable]
    public partial class MetadataCollection
    {
        private List<IMetadata> m_Items = new List<IMetadata>();

        /// <summary>
        /// Nothing in this stub adds to m_Items, so GetMetadata always returns default; the
        /// Localization package's MetadataCollection offers AddMetadata and serializes its items.
        /// </summary>
        public TObject GetMetadata<TObject>() where TObject : IMetadata
        {
            foreach (IMetadata item in m_Items)
            {
                if (item is TObject typed)
                {
                    return typed;
                }
            }
            return default;
        }
    }

    [Serializable]
    [Metadata(AllowedTypes = MetadataType.Locale, AllowMultiple = true)]
    public partial class FallbackLocale : IMetadata
    {
        [SerializeField]
        private Locale m_Locale;

        public FallbackLocale() { }

        public Locale Locale { get => m_Locale; set => m_Locale = value; }
    }
}
