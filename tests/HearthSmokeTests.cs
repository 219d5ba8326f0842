/*
 * Checks that HearthSmokeController changes a hearth's smoke as the HearthSmoke setting changes, a
 * frame after the change. The constructor builds a hearth near the origin and a campfire at x =
 * 100, each with its own smoke, and Dispose removes them along with every Smoke puff. That way
 * each test starts with no puffs, and Puffs can tell the hearth's puffs from the campfire's by
 * their x position.
 */
using System;
using System.Linq;
using Peldevik.LightsAndDecor.Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Peldevik.LightsAndDecor.Tests
{
    /// <summary>
    /// A hearth built as the game's are, carrying the controller that registration adds, placed in the
    /// world beside a campfire of the game's that no hearth owns.
    /// </summary>
    public class HearthSmokeTests : IDisposable
    {
        private readonly GameObject hearth, campfire;
        private readonly ParticleSystem smoke, flames;

        public HearthSmokeTests()
        {
            Assert.NotNull(Game.Plugin);
            // Each test starts from Normal, because the config file starts at Reduced and a
            // previous test may have left another value.
            RelicConfigManager.HearthSmoke.Value = HearthSmokeMode.Normal;
            GameObject prefab = Host.Fire("M_Round_Heart", Game.Prefab("SmokeBall"));
            prefab.AddComponent<HearthSmokeController>();
            hearth = Object.Instantiate(prefab);
            smoke = hearth.transform.Find("smoke").GetComponent<ParticleSystem>();
            flames = hearth.transform.Find("flames").GetComponent<ParticleSystem>();
            // The campfire has no controller, so its smoke shows what the setting must leave
            // alone.
            campfire = Object.Instantiate(Host.Fire("fire_pit", Game.Prefab("SmokeBall")));
            campfire.transform.position = new Vector3(100f, 0f, 0f);
        }

        public void Dispose()
        {
            Object.DestroyImmediate(hearth);
            Object.DestroyImmediate(campfire);
            // Puffs spawned during a test outlive the two objects, so they are destroyed too;
            // otherwise the next test's puff counts would include them.
            foreach (Smoke puff in Object.FindObjectsOfType<Smoke>()) Object.DestroyImmediate(puff.gameObject);
        }

        [Fact]
        public void The_setting_scales_stops_and_restores_the_hearths_own_smoke_on_the_next_frame()
        {
            var renderer = smoke.GetComponent<ParticleSystemRenderer>();
            float rate = smoke.emission.rateOverTimeMultiplier, flameRate = flames.emission.rateOverTimeMultiplier;
            // Under Normal, one frame leaves the emission rate as it was.
            EngineLoop.RunFrame();
            Assert.Equal(rate, smoke.emission.rateOverTimeMultiplier);

            RelicConfigManager.HearthSmoke.Value = HearthSmokeMode.Reduced;
            EngineLoop.RunFrame();
            // Reduced scales the rate to a quarter, so a rate of 8 becomes 2, and the smoke is
            // still drawn.
            Assert.Equal((rate * 0.25f, false), (smoke.emission.rateOverTimeMultiplier, renderer.forceRenderingOff));

            smoke.Emit(5);
            RelicConfigManager.HearthSmoke.Value = HearthSmokeMode.None;
            EngineLoop.RunFrame();
            // None stops emission, clears the five particles just emitted and hides the renderer,
            // while the flames keep their rate.
            Assert.Equal((0f, 0, true), (smoke.emission.rateOverTimeMultiplier, smoke.particleCount, renderer.forceRenderingOff));
            Assert.Equal(flameRate, flames.emission.rateOverTimeMultiplier);

            RelicConfigManager.HearthSmoke.Value = HearthSmokeMode.Normal;
            EngineLoop.RunFrame();
            // Going back to Normal restores the rate recorded at the start, not a rate scaled up
            // from zero.
            Assert.Equal((rate, false), (smoke.emission.rateOverTimeMultiplier, renderer.forceRenderingOff));
        }

        private static (bool Hidden, bool Clear)[] Puffs(bool fromHearth) => Object.FindObjectsOfType<Smoke>()
            .Where(puff => puff.transform.position.x < 50f == fromHearth)
            .Select(puff => (puff.GetComponent<MeshRenderer>().forceRenderingOff, puff.GetAlpha() == 0f)).ToArray();

        [Fact]
        public void Hearth_puffs_follow_the_setting_and_other_puffs_are_left_alone()
        {
            // With no interval between puffs, each spawner makes one puff per frame, so four
            // frames give four puffs each.
            foreach (SmokeSpawner spawner in Object.FindObjectsOfType<SmokeSpawner>()) spawner.m_interval = 0f;
            RelicConfigManager.HearthSmoke.Value = HearthSmokeMode.Reduced;
            for (int frame = 0; frame < 4; frame++) EngineLoop.RunFrame();
            // Three of the hearth's four puffs are hidden and clear and one stays visible;
            // ordering by Hidden makes the comparison independent of the order FindObjectsOfType
            // returns.
            Assert.Equal(new[] { (true, true), (true, true), (true, true), (false, false) }, Puffs(true).OrderByDescending(state => state.Hidden));
            Assert.Equal(Enumerable.Repeat((false, false), 4), Puffs(false));

            RelicConfigManager.HearthSmoke.Value = HearthSmokeMode.None;
            EngineLoop.RunFrame();
            // After one more frame under None, all five hearth puffs are hidden and clear, while
            // all five campfire puffs stay visible.
            Assert.Equal(Enumerable.Repeat((true, true), 5), Puffs(true));
            Assert.Equal(Enumerable.Repeat((false, false), 5), Puffs(false));
        }
    }
}
