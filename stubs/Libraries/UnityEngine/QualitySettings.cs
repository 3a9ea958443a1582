// Stands in for Unity's engine: QualitySettings over the project's quality table (five Android levels; lower levels
// cap model and effect detail through maximumLODLevel).
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int s_level = 4;
        public static string[] names => new[] { "AndroidLevel1", "AndroidLevel2", "AndroidLevel3", "AndroidLevel4", "AndroidLevel5" };
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index) { s_level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static int maximumLODLevel => (names.Length - 1 - s_level) / 2;
        public static int vSyncCount => 0;
        public static float lodBias => 1f;
    }
}
