/*
 * Scales or hides hearth smoke according to the HearthSmoke config mode. This covers both the
 * particle systems inside the hearth and the separate smoke puffs spawned by its SmokeSpawners. In
 * Awake, HearthSmokeController records each smoke particle system's original emission rates and
 * render flag; it rescales them whenever the mode changes and reasserts the render flag in each
 * LateUpdate. Harmony patches tie spawned puffs to a controller: the Spawn prefix publishes the
 * spawner's controller in a thread-static field, the Smoke.OnEnable postfix marks puffs enabled
 * during that window with a HearthSmokeVisual, and the CustomUpdate postfix keeps each marked
 * puff's visibility in step with the mode.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Peldevik.LightsAndDecor {
    public sealed class HearthSmokeController : MonoBehaviour {
        internal static readonly bool DiagnosticsEnabled = true;
        /// <summary>
        /// Diagnostic logging is limited to the two round hearth prefabs and their instantiated
        /// clones.
        /// </summary>
        internal bool DiagnosticsActive =>
            DiagnosticsEnabled && (name == "M_Round_Heart" || name == "M_Round_Heart_small" ||
                                   name == "M_Round_Heart(Clone)" || name == "M_Round_Heart_small(Clone)");
        internal static void LogSetup(string stage, string expectedName, GameObject hearth) {
            // Logs the fireplace, controller and each SmokeSpawner found on a hearth during setup,
            // but only when the expected name is one of the two round hearths.
            if (!DiagnosticsEnabled || (expectedName != "M_Round_Heart" && expectedName != "M_Round_Heart_small")) return;
            var spawners = hearth.GetComponentsInChildren<SmokeSpawner>(true);
            Debug.Log("[Peldevik Hearth Debug] " + stage + " expected=" + expectedName +
                      " actual=" + hearth.name + " " +
                      $"fireplace={hearth.GetComponentInChildren<Fireplace>(true) != null} " +
                      $"controller={hearth.GetComponent<HearthSmokeController>() != null} spawners={spawners.Length}");
            foreach (var spawner in spawners) {
                Debug.Log("[Peldevik Hearth Debug] " + expectedName + " spawner=" + spawner.name +
                          " " + $"activeSelf={spawner.gameObject.activeSelf} interval={spawner.m_interval} " +
                          DescribeSmoke(spawner.m_smokePrefab));
            }
        }

        private static string DescribeSmoke(GameObject puff) {
            if (!puff) return "smokePrefab=missing";
            var renderer = puff.GetComponent<MeshRenderer>();
            var filter = puff.GetComponent<MeshFilter>();
            Material material = renderer ? renderer.sharedMaterial : null;
            Shader shader = material ? material.shader : null;
            return $"smoke={puff.name} script={puff.GetComponent<Smoke>() != null} " +
                   $"rigidbody={puff.GetComponent<Rigidbody>() != null} meshRenderer={renderer != null} " +
                   "mesh=" + (filter && filter.sharedMesh ? filter.sharedMesh.name : "missing") +
                   " material=" + (material ? material.name : "missing") +
                   " shader=" + (shader ? shader.name : "missing") + " " +
                   $"colorProperty={material && material.HasProperty("_Color")}";
        }

        internal void LogPuff(HearthSmokeVisual marker, Smoke puff) {
            // At most four puffs are logged per controller. ApplyMode resets the counter when
            // diagnostics are active, so each mode change logs four more.
            if (!DiagnosticsActive || loggedPuffs >= 4) return;
            loggedPuffs++;
            var renderer = puff.GetComponent<MeshRenderer>();
            Debug.Log($"[Peldevik Hearth Debug] {name} id={GetInstanceID()} puff={loggedPuffs}/4 " +
                      $"mode={CurrentMode} owned={marker.IsModSmoke} " +
                      $"rendererEnabled={renderer && renderer.enabled} forceRenderingOff=" +
                      (renderer ? renderer.forceRenderingOff.ToString() : "missing") +
                      " " + DescribeSmoke(puff.gameObject));
        }

        [System.ThreadStatic]
        internal static HearthSmokeController SpawnOwner;
        private readonly List<SmokeParticle> particles = new List<SmokeParticle>();
        private int loggedPuffs;
        private sealed class SmokeParticle {
            public ParticleSystem System;
            public ParticleSystemRenderer Renderer;
            public bool OriginalForceOff;
            public float TimeRate;
            public float DistanceRate;
        }
        /// <summary>
        /// Compared with the config in each LateUpdate, so a changed mode is applied without any
        /// callback from the config.
        /// </summary>
        private HearthSmokeMode? appliedMode;
        /// <summary>
        /// A missing config entry falls back to Normal.
        /// </summary>
        internal static HearthSmokeMode CurrentMode => RelicConfigManager.HearthSmoke?.Value ?? HearthSmokeMode.Normal;

        private void Awake() {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true)) {
                // Only systems with 'smok' in their own name, or in an ancestor's name below this
                // object, are tracked. The original rates and render flag are stored so that every
                // mode scales from them rather than from already scaled values.
                if (!IsSmoke(system.transform)) continue;
                var emission = system.emission;
                var renderer = system.GetComponent<ParticleSystemRenderer>();
                particles.Add(new SmokeParticle {
                    System = system, Renderer = renderer,
                    OriginalForceOff = renderer && renderer.forceRenderingOff,
                    TimeRate = emission.rateOverTimeMultiplier,
                    DistanceRate = emission.rateOverDistanceMultiplier
                });
            }
            ApplyMode();
        }

        private bool IsSmoke(Transform current) {
            // The walk stops before the controller's own transform, so its name never counts. A
            // child named 'SmokeTop' matches as 'smoketop', but smoke in the hearth object's own
            // name does not.
            for (; current && current != transform; current = current.parent) {
                if (current.name.ToLowerInvariant().Contains("smok")) return true;
            }
            return false;
        }

        private void LateUpdate() {
            if (appliedMode != CurrentMode) ApplyMode();
            // The render flag is reasserted every frame, overriding any other change within one
            // frame, while systems that were hidden originally stay hidden.
            foreach (var item in particles) if (item.Renderer)
                item.Renderer.forceRenderingOff = item.OriginalForceOff || CurrentMode == HearthSmokeMode.None;
        }

        private void ApplyMode() {
            HearthSmokeMode mode = CurrentMode;
            // Example: Reduced turns an original rate of 20 particles per second into 5. None sets
            // the rate to 0, hides the renderer and clears the live particles of that system only.
            float emissionMultiplier = mode == HearthSmokeMode.None ? 0f : mode == HearthSmokeMode.Reduced ? 0.25f : 1f;
            foreach (var item in particles) {
                if (!item.System) continue;
                var emission = item.System.emission;
                emission.rateOverTimeMultiplier = item.TimeRate * emissionMultiplier;
                emission.rateOverDistanceMultiplier = item.DistanceRate * emissionMultiplier;
                if (item.Renderer) item.Renderer.forceRenderingOff =
                    item.OriginalForceOff || mode == HearthSmokeMode.None;
                if (mode == HearthSmokeMode.None) item.System.Clear(false);
            }
            if (DiagnosticsActive) {
                loggedPuffs = 0;
                Debug.Log($"[Peldevik Hearth Debug] {name} id={GetInstanceID()} " +
                          $"mode={mode} localParticleSystems={particles.Count} emissionMultiplier={emissionMultiplier}");
            }
            appliedMode = mode;
        }
    }

    public sealed class HearthSmokeVisual : MonoBehaviour {
        internal bool IsModSmoke { get; private set; }
        private static uint nextSmoke;
        private MeshRenderer smokeRenderer;
        private bool originalForceRenderingOff;
        private bool keepWhenReduced;
        internal bool KeepWhenReduced => keepWhenReduced;

        internal void Assign(bool owned) {
            // A puff enabled again first gets back the render flag it had when it was last
            // claimed, so an unowned reuse is not left hidden.
            if (IsModSmoke && smokeRenderer) smokeRenderer.forceRenderingOff = originalForceRenderingOff;
            IsModSmoke = owned;
            if (!owned) return;
            smokeRenderer = GetComponent<MeshRenderer>();
            if (smokeRenderer) originalForceRenderingOff = smokeRenderer.forceRenderingOff;
            // The counter is shared across all puffs, so the 4th, 8th and 12th claimed puffs stay
            // visible in Reduced. After the uint wraps, 0 % 4 is still 0, so the every-fourth
            // pattern holds.
            keepWhenReduced = (++nextSmoke % 4u) == 0u;
            ApplyVisibility();
        }

        internal void ApplyVisibility() {
            if (!smokeRenderer) return;
            HearthSmokeMode mode = HearthSmokeController.CurrentMode;
            smokeRenderer.forceRenderingOff = originalForceRenderingOff || mode == HearthSmokeMode.None ||
                                              (mode == HearthSmokeMode.Reduced && !keepWhenReduced);
        }
    }

    [HarmonyPatch]
    internal static class HearthSmokeSpawnPatch {
        /// <summary>
        /// Patches every overload named Spawn declared on SmokeSpawner.
        /// </summary>
        private static IEnumerable<System.Reflection.MethodBase> TargetMethods() => AccessTools.GetDeclaredMethods(typeof(SmokeSpawner))
            .Where(method => method.Name == "Spawn");
        private static void Prefix(SmokeSpawner __instance, out HearthSmokeController __state) {
            __state = HearthSmokeController.SpawnOwner;
            // The previous owner is saved in __state first, so nested spawns restore it. A spawner
            // with no controller above it sets null and claims nothing.
            HearthSmokeController.SpawnOwner = __instance.GetComponentInParent<HearthSmokeController>();
        }
        private static System.Exception Finalizer(System.Exception __exception, HearthSmokeController __state) {
            // A Harmony finalizer runs even when Spawn throws. Returning the exception unchanged
            // lets it propagate after the owner is restored.
            HearthSmokeController.SpawnOwner = __state;
            return __exception;
        }
    }

    [HarmonyPatch(typeof(Smoke), "OnEnable")]
    internal static class HearthSmokeOwnershipPatch {
        private static void Postfix(Smoke __instance) {
            bool owned = HearthSmokeController.SpawnOwner != null;
            var marker = __instance.GetComponent<HearthSmokeVisual>();
            // A puff that was never claimed and is enabled outside a controller's spawn gets no
            // component. A marked puff enabled outside one is released through Assign(false).
            if (!marker && !owned) return;
            if (!marker) marker = __instance.gameObject.AddComponent<HearthSmokeVisual>();
            marker.Assign(owned);
            if (owned) HearthSmokeController.SpawnOwner.LogPuff(marker, __instance);
        }
    }

    [HarmonyPatch(typeof(Smoke), "CustomUpdate")]
    internal static class HearthSmokeVisibilityPatch {
        private static void Postfix(Smoke __instance) {
            var marker = __instance.GetComponent<HearthSmokeVisual>();
            // Runs after each Smoke update, so a mode change reaches puffs already in the air.
            if (marker && marker.IsModSmoke) marker.ApplyVisibility();
        }
    }
}
