// Stand-in for Unity Localization's settings and databases (UnityEngine.Localization.Settings): the selected locale, the available locales, and strings/assets from an in-memory registry that the host or a test fills.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat;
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

    public class LocalizationSettings : ScriptableObject
    {
        /// <summary>The project's locale: registered first, and the fallback for missing strings.</summary>
        public const string DefaultLocaleCode = "en-US";

        private static LocalizationSettings instance;
        private static LocalesProvider availableLocales;
        private static Locale selectedLocale;
        private static readonly LocalizedStringDatabase stringDatabase = new LocalizedStringDatabase();
        private static readonly LocalizedAssetDatabase assetDatabase = new LocalizedAssetDatabase();

        static LocalizationSettings()
        {
            EngineLoop.Resetting += () =>
            {
                instance = null;
                availableLocales = null;
                selectedLocale = null;
                stringDatabase.Clear();
                assetDatabase.Clear();
            };
        }

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalesProvider AvailableLocales
        {
            get
            {
                if (availableLocales == null)
                {
                    availableLocales = new LocalesProvider();
                    // Unity loads the available locales from the project's settings. Here the
                    // provider starts with en-US alone, and other locales appear only as strings
                    // or assets are registered.
                    availableLocales.AddLocale(Locale.CreateLocale(DefaultLocaleCode));
                }
                return availableLocales;
            }
        }

        /// <summary>
        /// This is fixed to en-US here, unlike Unity, where the project locale is chosen in the
        /// settings.
        /// </summary>
        public static Locale ProjectLocale => AvailableLocales.GetLocale(DefaultLocaleCode);

        /// <summary>The current locale (the project's locale until one is chosen); choosing another raises SelectedLocaleChanged.</summary>
        public static Locale SelectedLocale
        {
            get => selectedLocale ??= ProjectLocale;
            set
            {
                if (ReferenceEquals(SelectedLocale, value)) return;
                selectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        public static LocalizedStringDatabase StringDatabase => stringDatabase;
        public static LocalizedAssetDatabase AssetDatabase => assetDatabase;

        /// <summary>
        /// The handle is already complete here and creates the settings object on first read,
        /// whereas Unity's operation loads locales and tables asynchronously.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation =>
            AsyncOperationHandle<LocalizationSettings>.Succeeded(instance ??= CreateInstance<LocalizationSettings>());

        /// <summary>Stand-in only: files a string under a locale (registered if new), a table and a key.</summary>
        public static void RegisterString(string localeCode, string table, string key, string value)
        {
            Locale locale = LocaleFor(localeCode);
            stringDatabase.GetTable(table, locale).AddEntry(key, value);
        }

        /// <summary>Stand-in only: files an asset (sprite, texture, font…) under a locale (registered if new), a table and a key.</summary>
        public static void RegisterAsset(string localeCode, string table, string key, Object asset)
        {
            assetDatabase.Register(LocaleFor(localeCode).Identifier.Code, table, key, asset);
        }

        private static Locale LocaleFor(string code)
        {
            Locale locale = AvailableLocales.GetLocale(code);
            if (locale == null)
            {
                locale = Locale.CreateLocale(code);
                AvailableLocales.AddLocale(locale);
            }
            return locale;
        }
    }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id) => Locales.Find(l => l != null && l.Identifier == id);

        public void AddLocale(Locale locale)
        {
            if (GetLocale(locale.Identifier) == null) Locales.Add(locale);
        }
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<(string locale, string table), StringTable> tables = new Dictionary<(string, string), StringTable>();

        internal void Clear() => tables.Clear();

        /// <summary>The locale's table of that name (an empty one if nothing was filed under it).</summary>
        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            locale ??= LocalizationSettings.SelectedLocale;
            var id = (locale.Identifier.Code, tableReference.TableCollectionName ?? "");
            if (!tables.TryGetValue(id, out StringTable table))
            {
                table = ScriptableObject.CreateInstance<StringTable>();
                table.name = $"{id.Item2}_{id.Item1}";
                table.TableCollectionName = id.Item2;
                table.LocaleIdentifier = locale.Identifier;
                tables[id] = table;
            }
            return table;
        }

        public AsyncOperationHandle<StringTable> GetTableAsync(TableReference tableReference, Locale locale = null) =>
            AsyncOperationHandle<StringTable>.Succeeded(GetTable(tableReference, locale));

        /// <summary>
        /// The entry in the locale (or, with fallback, in the project's locale), formatted with the arguments;
        /// a missing entry answers its key.
        /// </summary>
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference,
            IList<object> arguments = null, Locale locale = null,
            FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, object localVariables = null)
        {
            // localVariables is ignored here, unlike Unity, which makes them available to the
            // format. A missing entry gives its key here, where Unity by default reports the
            // translation as missing.
            string key = tableEntryReference.Lookup;
            locale ??= LocalizationSettings.SelectedLocale;
            StringTableEntry entry = GetTable(tableReference, locale).GetEntry(key);
            if (entry == null && fallbackBehavior != FallbackBehavior.DontUseFallback)
            {
                Locale project = LocalizationSettings.ProjectLocale;
                if (project != null && project != locale) entry = GetTable(tableReference, project).GetEntry(key);
            }
            return entry == null ? key : Smart.Format(entry.Value, arguments);
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference, TableEntryReference tableEntryReference,
            IList<object> arguments = null, Locale locale = null,
            FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, object localVariables = null) =>
            AsyncOperationHandle<string>.Succeeded(GetLocalizedString(tableReference, tableEntryReference, arguments, locale, fallbackBehavior, localVariables));
    }

    public class LocalizedAssetDatabase
    {
        private readonly Dictionary<(string locale, string table, string key), Object> assets = new Dictionary<(string, string, string), Object>();

        internal void Clear() => assets.Clear();

        internal void Register(string localeCode, string table, string key, Object asset) => assets[(localeCode, table, key)] = asset;

        /// <summary>The asset filed for the locale (or, with fallback, the project's locale); a missing one answers null.</summary>
        public AsyncOperationHandle<TObject> GetLocalizedAssetAsync<TObject>(TableReference tableReference, TableEntryReference tableEntryReference,
            Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings) where TObject : Object
        {
            locale ??= LocalizationSettings.SelectedLocale;
            string table = tableReference.TableCollectionName, key = tableEntryReference.Lookup;
            // Fallback here reads only the en-US entry and the handle is already complete, whereas
            // Unity loads the asset through Addressables.
            if (!assets.TryGetValue((locale.Identifier.Code, table, key), out Object asset) && fallbackBehavior != FallbackBehavior.DontUseFallback)
                assets.TryGetValue((LocalizationSettings.DefaultLocaleCode, table, key), out asset);
            return AsyncOperationHandle<TObject>.Succeeded(asset as TObject);
        }
    }
}
