/*
 * Checks how chandeliers registered as pieces have their candle mounts rebuilt, using the game's
 * bogwitch candle as the source of lit parts. Registered finds the registered prefab by name, and
 * Candle asserts what every rebuilt mount must hold. The theory and ship tests walk the mounts in
 * order and check scale, light and flame; the last test calls CandlePlugin.Apply directly on a
 * chandelier that should be returned with nothing added.
 */
using System.Linq;
using Jotunn.Managers;
using Peldevik.LightsAndDecor.Example;
using UnityEngine;
using Xunit;

namespace Peldevik.LightsAndDecor.Tests
{
    public class CandleTests
    {
        /// <summary>
        /// Single throws if no registered piece has the name or if two do, so a missing or doubled
        /// registration fails here.
        /// </summary>
        private static Transform Registered(string name) =>
            PieceManager.Instance.Pieces.Single(piece => piece.PiecePrefab.name == name).PiecePrefab.transform;

        /// <summary>Checks that the mount became, in its own slot, a candle of the game's lit parts.</summary>
        private static Transform Candle(Transform chandelier, string mount, int slot)
        {
            Transform candle = chandelier.Find(mount);
            // The mount must keep its place among its siblings, so it was rebuilt in its slot and
            // not appended at the end.
            Assert.Equal(slot, candle.GetSiblingIndex());
            Assert.NotNull(candle.Find("full").GetComponent<MeshRenderer>());
            Light light = candle.Find("high").GetComponent<Light>();
            Assert.Equal((1.35f, 10f), (light.intensity, light.range));
            return candle;
        }

        [Theory]
        [InlineData("M_Chandelier_Viking_1", 12, 0.375f, 0.75f, false)]
        [InlineData("M_Chandelier_Viking_2", 4, 0.140625f, 0.375f, true)]
        [InlineData("M_Chandelier_Viking_3", 12, 0.140625f, 0.375f, true)]
        [InlineData("M_Chandelier_Viking_4", 12, 0.5f, 0.5f, true)]
        public void Each_chandelier_mount_becomes_a_lit_candle_scaled_from_the_mount(string name, int mounts, float width, float height, bool small)
        {
            Assert.NotNull(Game.Plugin);
            ParticleSystem source = Game.Prefab("Candle_resin_bogwitch").GetComponentInChildren<ParticleSystem>(true);
            // Mount i is named Candle_i and sits at sibling index i - 1; for M_Chandelier_Viking_2
            // that is Candle_1 to Candle_4 at indices 0 to 3.
            for (int i = 1; i <= mounts; i++)
            {
                Transform candle = Candle(Registered(name), $"Candle_{i}", i - 1);
                Assert.Equal((new Vector3(width, height, width), new Vector3(0f, 0.025f, 0f)), (candle.localScale, candle.Find("high").localPosition));
                ParticleSystem flame = candle.GetComponentInChildren<ParticleSystem>(true);
                // Small candles put the flame at a fixed height of 0.286 and halve the source's
                // start size with the shape module off; the others keep the source's flame
                // position, full size and shape.
                Assert.Equal(small ? new Vector3(0f, 0.286f, 0f) : source.transform.localPosition, flame.transform.localPosition);
                Assert.Equal((source.main.startSizeMultiplier * (small ? 0.5f : 1f), !small), (flame.main.startSizeMultiplier, flame.shape.enabled));
            }
            // One past the last mount must not exist, so no extra candle was added.
            Assert.Null(Registered(name).Find($"Candle_{mounts + 1}"));
        }

        [Fact]
        public void The_ship_chandelier_fills_its_left_and_right_mounts_with_candles_of_their_own_size()
        {
            Assert.NotNull(Game.Plugin);
            Transform ship = Registered("M_Chandelier_Viking_Ship"), high = Game.Prefab("Candle_resin_bogwitch").transform.Find("high");
            for (int i = 1; i <= 5; i++)
            {
                // Left and right mounts alternate, so pair i takes slots 2i - 2 and 2i - 1; for i
                // = 3 that is slots 4 and 5.
                Transform left = Candle(ship, $"Candle_{i}_Left", 2 * i - 2);
                Candle(ship, $"Candle_{i}_Right", 2 * i - 1);
                Assert.Equal((Vector3.one, high.localPosition), (left.localScale, left.Find("high").localPosition));
            }
        }

        [Fact]
        public void A_chandelier_comes_back_untouched_when_a_mount_is_missing_or_the_bogwitch_candle_is_not_lit()
        {
            Assert.NotNull(Game.Plugin);
            GameObject chandelier = Host.Add("M_Chandelier_Viking_2", Host.Prefabs.transform);
            for (int i = 1; i <= 3; i++) Host.Add($"Candle_{i}", chandelier.transform);
            // With only three of Viking_2's four mounts present, Apply returns the same object.
            Assert.Same(chandelier, CandlePlugin.Apply(chandelier));

            Host.Add("Candle_4", chandelier.transform);
            GameObject high = Game.Prefab("Candle_resin_bogwitch").transform.Find("high").gameObject;
            high.SetActive(false);
            // The bogwitch's high part is switched off to make its candle unlit; finally switches
            // it back so later tests still find it lit.
            try { Assert.Same(chandelier, CandlePlugin.Apply(chandelier)); }
            finally { high.SetActive(true); }
            // Assert.Same only checks identity, so this confirms no candle parts were built in
            // either case.
            Assert.Null(chandelier.transform.Find("Candle_1/full"));
        }
    }
}
