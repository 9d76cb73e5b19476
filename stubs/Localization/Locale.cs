// Stand-in for Unity Localization's locales (UnityEngine.Localization): a locale asset and its identifier (a culture code).
using System;
using System.Globalization;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        [SerializeField] private string m_Code;

        public LocaleIdentifier(string code) { m_Code = code; }
        public LocaleIdentifier(CultureInfo culture) { m_Code = culture?.Name; }

        public string Code => m_Code;

        /// <summary>The culture of the code, or null when .NET knows no such culture.</summary>
        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(m_Code)) return null;
                try { return CultureInfo.GetCultureInfo(m_Code); }
                catch (CultureNotFoundException) { return null; }
            }
        }

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public static implicit operator LocaleIdentifier(CultureInfo culture) => new LocaleIdentifier(culture);

        public bool Equals(LocaleIdentifier other) => m_Code == other.m_Code;
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => m_Code?.GetHashCode() ?? 0;
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Equals(b);
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => !a.Equals(b);

        public override string ToString()
        {
            CultureInfo culture = CultureInfo;
            return culture != null && culture.Name.Length > 0 ? $"{culture.EnglishName} ({m_Code})" : m_Code;
        }
    }

    /// <summary>
    /// This Locale keeps only an identifier and a display name, while Unity's Locale also holds
    /// metadata, a sort order and a formatter.
    /// </summary>
    public class Locale : ScriptableObject
    {
        [SerializeField] private LocaleIdentifier m_Identifier;
        [SerializeField] private string m_LocaleName;

        public LocaleIdentifier Identifier
        {
            get => m_Identifier;
            set => m_Identifier = value;
        }

        public string LocaleName
        {
            get => m_LocaleName;
            set => m_LocaleName = value;
        }

        public static Locale CreateLocale(string code) => CreateLocale(new LocaleIdentifier(code));

        public static Locale CreateLocale(LocaleIdentifier identifier)
        {
            var locale = CreateInstance<Locale>();
            locale.m_Identifier = identifier;
            locale.m_LocaleName = identifier.ToString();
            locale.name = locale.m_LocaleName;
            return locale;
        }

        public override string ToString() => m_LocaleName;
    }
}
