// Stand-in for Unity Localization's Locale, LocaleIdentifier and LocalizedString: no string table ships, so a string resolves to Unity's missing-entry text.
using System.Collections.Generic;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
    }

    public class Locale
    {
        internal Locale(string code) { Identifier = new LocaleIdentifier(code); }
        public LocaleIdentifier Identifier { get; }
    }

    public class LocalizedString
    {
        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }
        public IList<object> Arguments { get; set; }
        public bool IsEmpty => string.IsNullOrEmpty(TableReference.TableCollectionName) || (string.IsNullOrEmpty(TableEntryReference.Key) && TableEntryReference.KeyId == 0);

        /// <summary>
        /// Arguments go unused: unlike Unity, no table is looked up and nothing is formatted into
        /// the result.
        /// </summary>
        public string GetLocalizedString() => Settings.LocalizedStringDatabase.Missing(TableReference, TableEntryReference);
    }
}
