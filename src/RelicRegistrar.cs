/*
 * Holds a fixed table of eight building pieces and turns it into Hammer pieces. InitConfig has to
 * run before RegisterAllRelics: it binds one switch per prefab name, defaulting to true, under the
 * Pieces section, and RegisterAllRelics reads those switches by key, so calling it first throws
 * KeyNotFoundException. RegisterAllRelics loads each enabled prefab from the given bundle and
 * passes it through CandlePlugin.Apply. It gives the two round hearths their particle fix and
 * smoke controller, sets comfort and hands a CustomPiece to PieceManager. GetAllCategories reads
 * the same table.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Peldevik.LightsAndDecor
{
    /// <summary>
    /// The add-on's pieces: one switch each in the config file, their categories, and their
    /// registration on the Hammer once the game's scene is up.
    /// </summary>
    internal static class RelicRegistrar
    {
        /// <summary>
        /// Each prefab name serves as the config key, the bundle asset name and, for the hearths,
        /// the name test in RegisterAllRelics, so renaming one means changing all three. Pieces
        /// reach PieceManager in this order.
        /// </summary>
        internal static readonly RelicRegistration[] Relics =
        {
            new RelicRegistration("M_Chandelier_Viking_1", "Viking Chandelier", Cost(("Iron", 4), ("Resin", 6)),
                "An iron ring of twelve candles to hang from the rafters.", "Lights"),
            new RelicRegistration("M_Chandelier_Viking_2", "Small Viking Chandelier", Cost(("Iron", 2), ("Resin", 2)),
                "A small iron ring of four candles.", "Lights"),
            new RelicRegistration("M_Chandelier_Viking_3", "Tiered Viking Chandelier", Cost(("Iron", 4), ("Resin", 6)),
                "Twelve small candles on an iron frame.", "Lights"),
            new RelicRegistration("M_Chandelier_Viking_4", "Great Viking Chandelier", Cost(("Iron", 6), ("Resin", 6)),
                "Twelve candles on a wide iron ring.", "Lights"),
            new RelicRegistration("M_Chandelier_Viking_Ship", "Longship Chandelier", Cost(("FineWood", 6), ("Iron", 2), ("Resin", 5)),
                "A carved longship carrying ten candles.", "Lights"),
            new RelicRegistration("M_Round_Heart", "Round Hearth", Cost(("Stone", 20), ("Coal", 5)),
                "A round stone hearth for the middle of the hall.", "Decor", 2),
            new RelicRegistration("M_Round_Heart_small", "Small Round Hearth", Cost(("Stone", 10), ("Coal", 2)),
                "A small round stone hearth.", "Decor", 1),
            new RelicRegistration("M_VikingBed", "Viking Bed", Cost(("FineWood", 8), ("DeerHide", 4), ("Feathers", 4)),
                "A carved bed with a fur cover.", "Decor", 1)
        };

        /// <summary>
        /// Keyed by prefab name; filled by InitConfig and read by RegisterAllRelics.
        /// </summary>
        private static readonly Dictionary<string, ConfigEntry<bool>> Enabled = new Dictionary<string, ConfigEntry<bool>>();

        /// <summary>
        /// Turns (item, amount) pairs into requirements with 0 extra per upgrade level and recover
        /// set to true, in the order given; Cost(("Iron", 4), ("Resin", 6)) gives 4 Iron then 6
        /// Resin.
        /// </summary>
        private static RequirementConfig[] Cost(params (string Item, int Amount)[] items) =>
            items.Select(item => new RequirementConfig(item.Item, item.Amount, 0, true)).ToArray();

        /// <summary>
        /// A second call rebinds every key and replaces the stored entries.
        /// </summary>
        public static void InitConfig(ConfigFile config)
        {
            foreach (RelicRegistration relic in Relics)
            {
                Enabled[relic.PrefabName] = config.Bind("Pieces", relic.PrefabName, true,
                    $"Adds the {relic.DisplayName} to the Hammer.");
            }
        }

        /// <summary>
        /// Distinct keeps first-seen order, so the table above gives Lights, then Decor.
        /// </summary>
        public static IEnumerable<string> GetAllCategories() => Relics.Select(relic => relic.Category).Distinct();

        public static void RegisterAllRelics(AssetBundle bundle)
        {
            foreach (RelicRegistration relic in Relics)
            {
                if (!Enabled[relic.PrefabName].Value) continue;
                GameObject prefab = bundle.LoadAsset<GameObject>(relic.PrefabName);
                // Covers a name absent from the bundle, for which LoadAsset gives null; the piece
                // is skipped with a warning rather than failing the whole loop.
                if (!prefab)
                {
                    Debug.LogWarning($"[NorreLio] Prefab {relic.PrefabName} is missing from the bundle; it is not added.");
                    continue;
                }
                // Later steps use the object CandlePlugin.Apply returns, not the one loaded from
                // the bundle.
                prefab = CandlePlugin.Apply(prefab);
                // The test compares exact prefab names, so only these two entries of the table get
                // the smoke handling.
                if (relic.PrefabName == "M_Round_Heart" || relic.PrefabName == "M_Round_Heart_small")
                {
                    HearthParticleShaderFix.Apply(prefab, bundle);
                    prefab.AddComponent<HearthSmokeController>();
                    HearthSmokeController.LogSetup("registration", relic.PrefabName, prefab);
                }
                // A prefab with no Piece component throws NullReferenceException here, which stops
                // the pieces after it from being added.
                prefab.GetComponent<Piece>().m_comfort = relic.Comfort;
                PieceManager.Instance.AddPiece(new CustomPiece(prefab, true, new PieceConfig
                {
                    Name = relic.DisplayName,
                    Description = relic.Description,
                    PieceTable = "Hammer",
                    Category = relic.Category,
                    Requirements = relic.Requirements
                }));
            }
        }
    }
}
