// Stand-in for Jotunn, the modding library: Main.ModGuid, PrefabManager (the game's prefabs and cloned
// prefabs, and OnPrefabsRegistered, raised when the game's scene comes up, as Jotunn hooks ZNetScene.Awake),
// PieceManager (categories and pieces for the hammer, read back through Categories and Pieces), the piece
// and requirement configs, and CustomPiece, which applies name and description to the prefab's Piece.
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
        }

        public string Item { get; }
        public int Amount { get; }
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>();
            Piece.m_name = pieceConfig.Name;
            Piece.m_description = pieceConfig.Description;
            PieceTable = pieceConfig.PieceTable;
            Category = pieceConfig.Category;
            Requirements = pieceConfig.Requirements;
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; }
        public string Category { get; }
        public RequirementConfig[] Requirements { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnPrefabsRegistered;

        // Clones sit under this inactive object, so they are prefabs and do not run.
        private readonly GameObject container = new GameObject("PrefabContainer");
        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        static PrefabManager() => new Harmony(Main.ModGuid).Patch(AccessTools.Method(typeof(ZNetScene), "Awake"),
            postfix: new HarmonyMethod(typeof(PrefabManager), nameof(RaisePrefabsRegistered)));

        private PrefabManager() => container.SetActive(false);

        private static void RaisePrefabsRegistered() => OnPrefabsRegistered?.Invoke();

        /// <summary>Own clones first, then the game's scene.</summary>
        public GameObject GetPrefab(string name) =>
            prefabs.TryGetValue(name, out GameObject prefab) && prefab ? prefab : ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;

        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            GameObject clone = Object.Instantiate(baseObject, container.transform, false);
            clone.name = name;
            prefabs[name] = clone;
            return clone;
        }
    }

    public class PieceManager
    {
        private readonly List<string> categories = new List<string>();
        private readonly List<CustomPiece> pieces = new List<CustomPiece>();

        public static PieceManager Instance { get; } = new PieceManager();
        public IReadOnlyList<string> Categories => categories;
        public IReadOnlyList<CustomPiece> Pieces => pieces;

        public void AddPieceCategory(string name)
        {
            if (!categories.Contains(name)) categories.Add(name);
        }

        public void AddPiece(CustomPiece customPiece) => pieces.Add(customPiece);
    }
}
