// Stand-in for Unity's QualitySettings and GUIUtility clipboard: plain state holders.
namespace UnityEngine
{
    public sealed class QualitySettings
    {
        public static int vSyncCount { get; set; }
        private static int _level;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = index;
    }

    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
