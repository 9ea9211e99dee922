// Stand-in for Unity Localization's settings: the game's locales, the selected one with its change event, and a string database with no entries (a look-up returns Unity's missing-entry text, "No translation found for ...").
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        static readonly LocalizationSettings instance = new LocalizationSettings();
        static readonly LocalesProvider locales = new LocalesProvider();
        static readonly LocalizedStringDatabase database = new LocalizedStringDatabase();
        static Locale selected = locales.Locales[0];

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => new AsyncOperationHandle<LocalizationSettings>(instance);
        public static LocalesProvider AvailableLocales => locales;
        public static LocalizedStringDatabase StringDatabase => database;
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => selected;
            set
            {
                if (selected == value) return;
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>
        {
            new Locale("tr"), new Locale("en"), new Locale("de"), new Locale("fr"), new Locale("pl"), new Locale("pt-BR"), new Locale("it"), new Locale("sq-AL")
        };
    }

    public class LocalizedStringDatabase
    {
        readonly StringTable emptyTable = new StringTable();

        public StringTable GetTable(TableReference tableReference) => emptyTable;

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments)
            => new AsyncOperationHandle<string>(Missing(tableReference, tableEntryReference));

        // No string table ships, so every entry is missing: Unity then answers with this text.
        internal static string Missing(TableReference table, TableEntryReference entry) =>
            "No translation found for '" + entry.Key + "' in " + table.TableCollectionName;
    }
}
