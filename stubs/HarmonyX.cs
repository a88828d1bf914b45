// Stand-in for HarmonyX, the mod loader's fork of Harmony: the one member the plug-in calls that
// Lib.Harmony lacks.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
