// Stand-in for HarmonyX's Harmony.PatchAll(Type), which BepInEx's Harmony has and Lib.Harmony lacks:
// it patches that one class through Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
