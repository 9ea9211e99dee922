// Stand-in for Unity Localization's table references and string tables: references by name/key, tables that hold no entries.
namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }
        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };
    }

    public struct TableEntryReference
    {
        public string Key { get; private set; }
        public long KeyId { get; private set; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
    }

    public class StringTableEntry { }

    public class SharedTableData
    {
        public class SharedTableEntry
        {
            public string Key { get; }
        }

        public SharedTableEntry GetEntry(long id) => null;
    }

    /// <summary>
    /// Holds no entries: every look-up gives null, as a real table does for a missing key.
    /// </summary>
    public class StringTable
    {
        public SharedTableData SharedData { get; } = new SharedTableData();
        public StringTableEntry GetEntry(string key) => null;
    }
}
