// Stand-in for HarmonyX's Harmony.PatchAll(Type) and Harmony.UnpatchSelf(), which Lib.Harmony lacks: they
// hand on to Lib.Harmony's class processor (it reads the type's HarmonyPatch attributes and applies its
// patches) and to UnpatchAll with this instance's id.
using System;
using HarmonyLib;

public static class HarmonyXPatchAll
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();

    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
