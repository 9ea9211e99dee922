// Stand-in for Unity's QualitySettings and GUIUtility clipboard: they hold what the scripts set; a quality level changes nothing here.
namespace UnityEngine
{
    public sealed class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
