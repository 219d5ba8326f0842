/*
 * Replaces the candle mounts of five named chandelier prefabs with copies of the lit candle
 * visuals from the Candle_resin_bogwitch prefab. Apply checks that the source visuals and every
 * expected mount exist before cloning, and any failed check returns the untouched input prefab. On
 * success, each mount in the clone is swapped for a new object with the same name, layer, parent,
 * local transform and sibling slot. That object holds a body copy and a flame copy sized for the
 * variant, and the clone is returned.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace Peldevik.LightsAndDecor {
    internal static class CandlePlugin {
        internal static GameObject Apply(GameObject prefab) {
            bool four = prefab.name == "M_Chandelier_Viking_2";
            bool twelve = prefab.name == "M_Chandelier_Viking_3";
            bool ship = prefab.name == "M_Chandelier_Viking_4";
            bool chandelier = prefab.name == "M_Chandelier_Viking_1" || four || twelve || ship;
            // Any other prefab name passes through unchanged. M_Chandelier_Viking_Ship is the one
            // accepted name that is not a chandelier, and it uses left/right mount pairs.
            if (!chandelier && prefab.name != "M_Chandelier_Viking_Ship") return prefab;
            GameObject bog = PrefabManager.Instance.GetPrefab("Candle_resin_bogwitch");
            Transform high = bog ? bog.transform.Find("high") : null;
            Transform full = bog ? bog.transform.Find("full") : null;
            // Lights, particles and renderers are searched including inactive children, but both
            // source objects must themselves be active, because the copies made below keep that
            // active state.
            if (high == null || full == null || !high.gameObject.activeSelf || !full.gameObject.activeSelf ||
                high.GetComponentInChildren<Light>(true) == null ||
                high.GetComponentInChildren<ParticleSystem>(true) == null ||
                full.GetComponentInChildren<Renderer>(true) == null) {
                Debug.LogWarning("[NorreLio] Could not find the lit Candle_resin_bogwitch visuals. " +
                                 "Keeping the original chandelier candles.");
                return prefab;
            }
            List<string> expectedMounts = new List<string>();
            if (chandelier) {
                // The four-candle chandelier has 4 mounts and every other chandelier 12; the mount
                // check below rejects any prefab whose names differ.
                int count = four ? 4 : 12;
                for (int candle = 1; candle <= count; candle++) expectedMounts.Add($"Candle_{candle}");
            } else {
                // Ten mounts in pairs, from Candle_1_Left and Candle_1_Right through Candle_5_Left
                // and Candle_5_Right.
                for (int candle = 1; candle <= 5; candle++) {
                    expectedMounts.Add($"Candle_{candle}_Left");
                    expectedMounts.Add($"Candle_{candle}_Right");
                }
            }
            // All mounts are checked on the source prefab before cloning, so a missing one leaves
            // no partly converted clone behind.
            foreach (string expected in expectedMounts) {
                if (prefab.transform.Find(expected) == null) {
                    Debug.LogWarning($"[NorreLio] Missing candle mount {expected} on {prefab.name}. Keeping the original prefab.");
                    return prefab;
                }
            }
            GameObject clone = PrefabManager.Instance.CreateClonedPrefab(prefab.name, prefab);
            if (!clone) return prefab;
            foreach (string candleName in expectedMounts) {
                Transform mount = clone.transform.Find(candleName);
                GameObject candle = new GameObject(candleName);
                candle.layer = mount.gameObject.layer;
                candle.transform.SetParent(mount.parent, false);
                candle.transform.localPosition = mount.localPosition;
                candle.transform.localRotation = mount.localRotation;
                candle.transform.localScale = mount.localScale;
                // The new candle takes the mount's slot in the child order, pushing the mount one
                // place later until it is destroyed below.
                candle.transform.SetSiblingIndex(mount.GetSiblingIndex());
                GameObject body = Object.Instantiate(full.gameObject, candle.transform, false);
                body.name = full.name;
                GameObject flame = Object.Instantiate(high.gameObject, candle.transform, false);
                flame.name = high.name;
                if (chandelier) {
                    Vector3 flameOffset = new Vector3(0f, 0.025f, 0f);
                    body.transform.localPosition = flameOffset;
                    flame.transform.localPosition = flameOffset;
                    // Example: a mount scaled (2, 2, 2) gives a candle scaled (1, 1, 1) on
                    // M_Chandelier_Viking_4. On M_Chandelier_Viking_1 the multiplier below gives
                    // (0.75, 1.5, 0.75).
                    if (ship) candle.transform.localScale = mount.localScale * 0.5f;
                    else {
                        Vector3 oldProportions = four || twelve ? new Vector3(0.140625f, 0.375f, 0.140625f) : new Vector3(0.375f, 0.75f, 0.375f);
                        candle.transform.localScale = Vector3.Scale(mount.localScale, oldProportions);
                    }
                }
                if (four || twelve || ship) {
                    // The check at the top requires a particle system under high, so this lookup
                    // on its copy finds one.
                    ParticleSystem particles = flame.GetComponentInChildren<ParticleSystem>(true);
                    particles.transform.localPosition = new Vector3(0f, 0.286f, 0f);
                    ParticleSystem.MainModule main = particles.main;
                    main.startSizeMultiplier *= 0.5f;
                    ParticleSystem.ShapeModule shape = particles.shape;
                    shape.enabled = false;
                }
                Light light = flame.GetComponentInChildren<Light>(true);
                light.intensity = 1.35f;
                light.range = 10f;
                // DestroyImmediate removes the mount at once rather than at frame end, so the
                // returned clone holds only the new candle under that name.
                Object.DestroyImmediate(mount.gameObject);
            }
            return clone;
        }
    }
}
