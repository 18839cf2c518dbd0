// Stand-in for the one member of HarmonyX (BepInEx's fork of Harmony, not served here) that the plug-in
// calls beyond Lib.Harmony: Harmony.UnpatchSelf.
namespace HarmonyLib;

public static class HarmonyXExtensions
{
    /// <summary>Removes every patch that this Harmony instance made.</summary>
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
