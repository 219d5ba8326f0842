/*
 * Gates interaction with M_VikingBed beds through a Harmony prefix on Bed.Interact, letting the
 * original run only when the character stands within half a unit of one of the bed's solid,
 * enabled box colliders. Other beds, null characters and beds without such colliders keep the
 * game's normal behavior.
 */
using HarmonyLib;
using UnityEngine;

namespace Peldevik.LightsAndDecor
{
    [HarmonyPatch(typeof(Bed), nameof(Bed.Interact))]
    internal static class VikingBedInteractionPatch
    {
        private const float MaximumDistanceFromCollider = 0.5f;

        private static bool Prefix(Bed __instance, Humanoid human, ref bool __result)
        {
            // Because && binds tighter than ||, the patch applies only to the exact name or names
            // starting with "M_VikingBed(".
            if (__instance == null || !__instance.gameObject.name.StartsWith("M_VikingBed(") && __instance.gameObject.name != "M_VikingBed")
            {
                return true;
            }

            if (human == null)
            {
                return true;
            }

            Vector3 playerPosition = human.transform.position;
            // Squared distances skip a square root: 0.5 × 0.5 gives 0.25.
            const float maxDistSq = MaximumDistanceFromCollider * MaximumDistanceFromCollider;
            bool foundEnabledCollider = false;

            foreach (BoxCollider collider in __instance.GetComponentsInChildren<BoxCollider>())
            {
                if (collider == null || !collider.enabled || collider.isTrigger)
                {
                    continue;
                }

                foundEnabledCollider = true;
                // A position inside the collider returns itself, giving distance zero.
                Vector3 closestPoint = collider.ClosestPoint(playerPosition);
                float distanceSq = (closestPoint - playerPosition).sqrMagnitude;

                if (distanceSq <= maxDistSq)
                {
                    return true;
                }
            }

            // With no usable collider, distance cannot be judged, so interaction proceeds.
            if (!foundEnabledCollider)
            {
                return true;
            }

            // For example, 0.6 away gives 0.36 > 0.25, so interaction fails.
            __result = false;
            return false;
        }
    }
}
