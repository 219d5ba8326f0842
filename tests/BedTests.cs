/*
 * Checks how a bed's Interact answers from the player's distance to its box collider, its name and
 * whether that box is a trigger. Each test first touches Game.Plugin so the plug-in and scene are
 * loaded, then places the bed and player on the x axis.
 */
using UnityEngine;
using Xunit;

namespace Peldevik.LightsAndDecor.Tests
{
    public class BedTests
    {
        private static Bed PlaceBed(string name, bool trigger)
        {
            var bed = new GameObject(name);
            bed.transform.position = new Vector3(10f, 0f, 0f);
            var box = bed.AddComponent<BoxCollider>();
            // The bed sits at x = 10 and the box is 2 wide along x, so it spans 9 to 11 and
            // distances are measured from its face at 11.
            box.size = new Vector3(2f, 1f, 1f);
            box.isTrigger = trigger;
            return bed.AddComponent<Bed>();
        }

        private static Humanoid PlayerAt(float x)
        {
            var player = new GameObject("Player").AddComponent<Humanoid>();
            player.transform.position = new Vector3(x, 0f, 0f);
            return player;
        }

        [Fact]
        public void Viking_bed_is_used_only_within_half_a_metre_of_its_solid_box()
        {
            Assert.NotNull(Game.Plugin);
            Bed bed = PlaceBed("M_VikingBed(Clone)", false);
            // 11.45 is 0.45 past the face at 11, so use is allowed; 11.55 is 0.55 past, so it is
            // refused.
            Assert.True(bed.Interact(PlayerAt(11.45f), false, false));
            Assert.False(bed.Interact(PlayerAt(11.55f), false, false));
        }

        [Fact]
        public void A_bed_of_another_name_and_a_bed_with_only_trigger_colliders_are_left_alone()
        {
            Assert.NotNull(Game.Plugin);
            // From x = 20 the player is 9 metres past the box, yet Interact still answers true for
            // both beds.
            Assert.True(PlaceBed("M_VikingBed", true).Interact(PlayerAt(20f), false, false));
            Assert.True(PlaceBed("bed(Clone)", false).Interact(PlayerAt(20f), false, false));
        }
    }
}
