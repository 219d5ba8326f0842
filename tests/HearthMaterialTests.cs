/*
 * Checks that HearthParticleShaderFix.Apply gives a bundle hearth's flame and smoke renderers
 * copies of the game's own fire materials. BundleHearth builds a hearth and its smoke puff whose
 * renderers all use a shader that does not draw, named like bundle materials. One test checks the
 * copies and the trimming of fuel effects; the other empties the scene's prefab list so no game
 * materials can be found.
 */
using System.Collections.Generic;
using System.Linq;
using Peldevik.LightsAndDecor.Example;
using UnityEngine;
using Xunit;

namespace Peldevik.LightsAndDecor.Tests
{
    public class HearthMaterialTests
    {
        /// <summary>
        /// Every bundle renderer gets a material on this shader, so any material with another
        /// shader must have come from Apply.
        /// </summary>
        private static readonly Shader Broken = new Shader("Hidden/InternalErrorShader");

        private static Material MaterialOf(GameObject part, string path = null) =>
            (path == null ? part : part.transform.Find(path).gameObject).GetComponent<Renderer>().sharedMaterial;

        /// <summary>A hearth as it comes from a bundle: the game's layout and material names, on a shader that does not draw.</summary>
        private static GameObject BundleHearth(string name, GameObject puff)
        {
            GameObject hearth = Host.Fire(name, puff);
            foreach (Renderer renderer in hearth.GetComponentsInChildren<Renderer>(true).Concat(puff.GetComponentsInChildren<Renderer>(true)))
                renderer.sharedMaterial = new Material(Broken) { name = renderer.sharedMaterial.name + " (Instance)" };
            return hearth;
        }

        [Fact]
        public void Hearth_renderers_get_copies_of_the_games_fire_materials_and_its_fuel_effects_keep_only_sounds()
        {
            Assert.NotNull(Game.Plugin);
            GameObject puff = Host.Puff("M_Round_Heart_smoke"), hearth = BundleHearth("M_Round_Heart", puff);
            // The flash carries a ParticleSystem and the sound does not, so the two can be told
            // apart when the fuel effects are filtered.
            GameObject sound = Host.Add("sfx_add_fuel", Host.Prefabs.transform), flash = Host.Add("vfx_add_fuel", Host.Prefabs.transform, typeof(ParticleSystem));
            EffectList fuel = hearth.GetComponent<Fireplace>().m_fuelAddedEffects;
            fuel.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = sound }, new EffectList.EffectData { m_prefab = flash } };
            Material gameFlame = MaterialOf(Game.Prefab("hearth"), "flames"), gameSmoke = MaterialOf(Game.Prefab("SmokeBall"));

            HearthParticleShaderFix.Apply(hearth, null);

            foreach ((Material game, Material copy) in new[] { (gameFlame, MaterialOf(hearth, "flames")), (gameSmoke, MaterialOf(puff)) })
            {
                Assert.NotSame(game, copy);
                // Each hearth material must be a separate object that carries the game material's
                // name and shader.
                Assert.Equal((game.name, game.shader), (copy.name, copy.shader));
            }
            // The game's own hearth material must stay the same object, still named flame and on
            // the particle shader, so Apply copies it and does not alter it.
            Assert.Same(gameFlame, MaterialOf(Game.Prefab("hearth"), "flames"));
            Assert.Equal(("flame", Host.ParticleShader), (gameFlame.name, gameFlame.shader));
            // Of the two fuel effects only the sound is left.
            Assert.Equal(new[] { sound }, hearth.GetComponent<Fireplace>().m_fuelAddedEffects.m_effectPrefabs.Select(effect => effect.m_prefab));
        }

        [Fact]
        public void Without_the_games_fire_materials_nothing_is_replaced_and_a_warning_is_logged()
        {
            Assert.NotNull(Game.Plugin);
            GameObject hearth = BundleHearth("M_Round_Heart_small", Host.Puff("M_Round_Heart_small_smoke"));
            Material own = MaterialOf(hearth, "flames");
            List<GameObject> prefabs = Game.Scene.m_prefabs;
            // An empty prefab list means neither the game hearth nor SmokeBall can be found;
            // finally restores it so later tests still see the game's prefabs.
            Game.Scene.m_prefabs = new List<GameObject>();
            try { Assert.Contains("no vanilla fire materials found", Game.Log(() => HearthParticleShaderFix.Apply(hearth, null))); }
            finally { Game.Scene.m_prefabs = prefabs; }
            // The flames renderer keeps its very own material when no game material is available.
            Assert.Same(own, MaterialOf(hearth, "flames"));
        }
    }
}
