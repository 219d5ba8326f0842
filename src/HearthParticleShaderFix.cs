/*
 * Makes a hearth prefab's fire particles use copies of the game's own fire and smoke materials.
 * Apply first strips the visual fuel-added effects. It then collects materials by suffix-stripped
 * name from the vanilla hearth, fire_pit and SmokeBall prefabs and from the smoke prefabs their
 * spawners point to. Finally it walks the given hearth and its spawners' smoke prefabs, replacing
 * each material whose name matches a collected one with a copy of that vanilla material, while the
 * vanilla sources stay unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Peldevik.LightsAndDecor {
    internal static class HearthParticleShaderFix {
        public static void Apply(GameObject hearth, AssetBundle bundle) {
            RemoveFuelPuff(hearth);
            Dictionary<string, Material> nativeMaterials = new Dictionary<string, Material>(System.StringComparer.Ordinal);
            HashSet<GameObject> sourceRoots = new HashSet<GameObject>();
            System.Action<GameObject, bool> collect = null;
            collect = (root, particlesOnly) => {
                // Add doubles as the visited check, so a smoke prefab reached from several
                // spawners, or a spawner chain that loops back, is read once.
                if (!root || !sourceRoots.Add(root)) return;
                foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true)) {
                    if (particlesOnly && !(renderer is ParticleSystemRenderer)) continue;
                    foreach (Material m in renderer.sharedMaterials) {
                        if (!m || !m.shader) continue;
                        string expected = CleanName(m.name);
                        // The first material seen under a name wins, in source order hearth,
                        // fire_pit, SmokeBall.
                        if (!nativeMaterials.ContainsKey(expected)) nativeMaterials.Add(expected, m);
                    }
                }
                foreach (SmokeSpawner spawner in root.GetComponentsInChildren<SmokeSpawner>(true)) {
                    collect(spawner.m_smokePrefab, false);
                }
            };
            foreach (string source in new[] { "hearth", "fire_pit", "SmokeBall" }) {
                GameObject prefab = ZNetScene.instance.GetPrefab(source);
                // For hearth and fire_pit only particle renderers are read. SmokeBall and every
                // spawner smoke prefab contribute all their renderers.
                if (prefab && prefab != hearth) collect(prefab, source != "SmokeBall");
            }
            if (nativeMaterials.Count == 0) {
                Debug.LogWarning("[NorreLio] Hearth materials v2: no vanilla fire materials found; no replacements performed.");
                return;
            }
            HashSet<GameObject> visited = new HashSet<GameObject>();
            Dictionary<Material, Material> copies = new Dictionary<Material, Material>();
            System.Action<GameObject, bool> repair = null;
            repair = (root, particlesOnly) => {
                if (!root || !visited.Add(root)) return;
                // Roots used as sources are skipped, so the vanilla prefabs keep their own
                // materials, including a SmokeBall that the hearth's spawners also point to.
                if (sourceRoots.Contains(root)) return;
                foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true)) {
                    if (particlesOnly && !(renderer is ParticleSystemRenderer)) continue;
                    Material[] materials = renderer.sharedMaterials;
                    bool rendererChanged = false;
                    for (int i = 0; i < materials.Length; i++) {
                        Material actual = materials[i];
                        if (!actual) continue;
                        string expected = CleanName(actual.name);
                        Material native;
                        if (!nativeMaterials.TryGetValue(expected, out native)) {
                            Debug.LogWarning($"[NorreLio] Hearth materials v2: no vanilla material named '{expected}' on '{renderer.name}' (shader '{(actual.shader ? actual.shader.name : "null")}').");
                            continue;
                        }
                        if (actual == native) continue;
                        Material copy;
                        // One copy per vanilla material is shared by every renderer that needs it.
                        // The copy takes the stripped name, so a later CleanName maps it back to
                        // the same key.
                        if (!copies.TryGetValue(native, out copy)) {
                            copy = new Material(native); copy.name = expected; copies.Add(native, copy);
                        }
                        materials[i] = copy;
                        rendererChanged = true;
                    }
                    // sharedMaterials hands back a copy of the array, so the swaps take effect
                    // only when the array is written back.
                    if (rendererChanged) renderer.sharedMaterials = materials;
                }
                foreach (SmokeSpawner spawner in root.GetComponentsInChildren<SmokeSpawner>(true)) {
                    repair(spawner.m_smokePrefab, false);
                }
            };
            repair(hearth, true);
        }

        private static void RemoveFuelPuff(GameObject hearth) {
            foreach (Fireplace fireplace in hearth.GetComponentsInChildren<Fireplace>(true)) {
                EffectList effects = fireplace.m_fuelAddedEffects;
                if (effects == null || effects.m_effectPrefabs == null) continue;
                List<EffectList.EffectData> kept = new List<EffectList.EffectData>();
                foreach (EffectList.EffectData effect in effects.m_effectPrefabs) {
                    // Entries with no prefab are kept. An entry is dropped only when its prefab
                    // has a Renderer or ParticleSystem anywhere under it, so effects with neither
                    // survive.
                    if (effect == null || !effect.m_prefab) { kept.Add(effect); continue; }
                    bool visual = effect.m_prefab.GetComponentsInChildren<Renderer>(true).Length > 0 ||
                                  effect.m_prefab.GetComponentsInChildren<ParticleSystem>(true).Length > 0;
                    if (!visual) kept.Add(effect);
                }
                fireplace.m_fuelAddedEffects = new EffectList { m_effectPrefabs = kept.ToArray() };
            }
        }

        private static string CleanName(string name) {
            // Suffixes are stripped in this order. 'Fire (runtime hearth fix) (Instance)' becomes
            // 'Fire', while 'Fire (Instance) (runtime hearth fix)' becomes 'Fire (Instance)'.
            foreach (string suffix in new[] { " (Instance)", " (runtime hearth fix)" }) {
                if (name.EndsWith(suffix, System.StringComparison.Ordinal)) name = name.Substring(0, name.Length - suffix.Length);
            }
            return name;
        }
    }
}
