/*
 * Checks that registration turns each relic in RelicRegistrar.Relics into a hammer piece with the
 * relic's data, except the bed, which the config file written by Game switches off. It also checks
 * that the categories are Lights and Decor in that order, and that the smoke setting read at load
 * time came from that file.
 */
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using Xunit;

namespace Peldevik.LightsAndDecor.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void Each_relic_switched_on_reaches_the_hammer_with_its_category_requirements_and_comfort()
        {
            Assert.NotNull(Game.Plugin);
            Assert.Equal(new[] { "Lights", "Decor" }, PieceManager.Instance.Categories);
            foreach (RelicRegistration relic in RelicRegistrar.Relics)
            {
                // SingleOrDefault gives null when no piece has the prefab name and throws when two
                // do.
                CustomPiece piece = PieceManager.Instance.Pieces.SingleOrDefault(p => p.PiecePrefab.name == relic.PrefabName);
                if (relic.PrefabName == "M_VikingBed")
                {
                    Assert.Null(piece); // switched off in the config file
                    continue;
                }
                Assert.Equal(("Hammer", relic.Category, relic.DisplayName, relic.Description, relic.Comfort),
                             (piece.PieceTable, piece.Category, piece.Piece.m_name, piece.Piece.m_description, piece.Piece.m_comfort));
                Assert.Equal(relic.Requirements, piece.Requirements);
                // Only prefabs whose names start with M_Round_Heart carry the smoke controller.
                Assert.Equal(relic.PrefabName.StartsWith("M_Round_Heart"), piece.PiecePrefab.GetComponent<HearthSmokeController>() != null);
            }
            // Exactly one relic, the bed, is left out, so the piece count is one less than the
            // relic count.
            Assert.Equal(RelicRegistrar.Relics.Length - 1, PieceManager.Instance.Pieces.Count);
            Assert.Contains(PieceManager.Instance.Pieces, p => p.Piece.m_comfort > 0);
            // The value was read right after the plug-in loaded, so Reduced shows the config file
            // was read then.
            Assert.Equal(HearthSmokeMode.Reduced, Game.SmokeAtStart);
        }
    }
}
