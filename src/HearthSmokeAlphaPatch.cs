/*
 * Harmony postfix on Smoke.GetAlpha that zeroes the alpha of mod smoke when the current mode is
 * None, or Reduced without KeepWhenReduced.
 */
using HarmonyLib;
using UnityEngine;

namespace Peldevik.LightsAndDecor
{
    [HarmonyPatch(typeof(Smoke), "GetAlpha")]
    internal static class HearthSmokeAlphaPatch
    {
        private static void Postfix(Smoke __instance, ref float __result)
        {
            HearthSmokeVisual visual = __instance.GetComponent<HearthSmokeVisual>();
            // Smoke without this component, or not flagged as mod smoke, keeps its computed alpha.
            if (!visual || !visual.IsModSmoke) return;

            HearthSmokeMode mode = HearthSmokeController.CurrentMode;
            // && binds tighter than ||, so Reduced hides only visuals lacking KeepWhenReduced.
            if (mode == HearthSmokeMode.None || mode == HearthSmokeMode.Reduced && !visual.KeepWhenReduced)
                __result = 0f;
        }
    }
}
