/*
 * Installs Harmony patches, sets up configuration, loads an asset bundle embedded in the assembly
 * and adds piece categories; then registers relic pieces from that bundle. Registration waits on
 * two things in turn: Jotunn's prefab-registered event, then a coroutine that polls each frame
 * until ZNetScene.instance exists. The loaded bundle is kept in a field so the later callback can
 * pass it to RelicRegistrar. If the bundle fails to load, Awake returns before adding categories
 * or subscribing to the event, so no relics are registered. OnDestroy unsubscribes and removes
 * only the bed patches, because the smoke patches use a separate Harmony id that is not kept.
 */
using BepInEx;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Configs;
using UnityEngine;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace Peldevik.LightsAndDecor
{
    /// <summary>
    /// The Jotunn dependency makes BepInEx load Jotunn first, which Awake needs for PieceManager
    /// and PrefabManager.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class NorreLio : BaseUnityPlugin
    {
        public const string PluginGUID = "Peldevik.LightsAndDecor";
        public const string PluginName = "NorreLio";
        public const string PluginVersion = "1.0.5";

        private AssetBundle relicsBundle;
        private HarmonyLib.Harmony bedInteractionHarmony;

        void Awake()
        {
            // Kept in a field so OnDestroy can call UnpatchSelf, which removes only patches made
            // under this id.
            bedInteractionHarmony = new HarmonyLib.Harmony("Peldevik.LightsAndDecor.VikingBedInteraction");
            bedInteractionHarmony.PatchAll(typeof(VikingBedInteractionPatch));
            // Runs before the config and bundle steps; any failure inside is caught and logged, so
            // Awake continues.
            ApplyHearthSmokePatches();

            // Initialize config manager first
            RelicConfigManager.Init(PluginGUID, Config);

            // Load platform-specific bundle from embedded resources
            string resourcePath = GetPlatformBundleResourcePath();
            relicsBundle = EmbeddedAssetBundleLoader.LoadBundle(resourcePath);

            // Returning here skips category registration and the event subscription, so
            // DelayedRegister never runs.
            if (relicsBundle == null)
            {
                Logger.LogError($"Failed to load embedded AssetBundle: {resourcePath}");
                return;
            }

            // Initialize config for all pieces
            RelicRegistrar.InitConfig(Config);

            // Register piece categories
            foreach (var category in RelicRegistrar.GetAllCategories())
            {
                PieceManager.Instance.AddPieceCategory(category);
            }

            // Wait for prefabs to be registered, then populate ZNet scene
            PrefabManager.OnPrefabsRegistered += OnPrefabsRegistered;
        }

        private void ApplyHearthSmokePatches()
        {
            // A local instance with its own id, so an UnpatchSelf in the catch block touches only
            // these smoke patches.
            var smokeHarmony = new HarmonyLib.Harmony("Peldevik.LightsAndDecor.HearthSmoke");
            try
            {
                // Patches are applied one class at a time, so if a later call throws, the earlier
                // ones are already installed until the catch removes them.
                smokeHarmony.PatchAll(typeof(HearthSmokeVisibilityPatch));
                smokeHarmony.PatchAll(typeof(HearthSmokeOwnershipPatch));
                smokeHarmony.PatchAll(typeof(HearthSmokeSpawnPatch));
                smokeHarmony.PatchAll(typeof(HearthSmokeAlphaPatch));

                if (HearthSmokeController.DiagnosticsEnabled)
                    Logger.LogInfo("[Peldevik Hearth Debug] Smoke patches installed.");
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning("Could not install hearth smoke patches: " + ex);

                // Never let one patch failure leave a partially patched server/client.
                try { smokeHarmony.UnpatchSelf(); }
                catch (System.Exception unpatchEx) { Logger.LogWarning("Could not remove partial hearth smoke patches: " + unpatchEx); }
            }
        }

        /// <summary>
        /// Both switch branches return the same embedded resource name, so every platform loads one
        /// bundle.
        /// </summary>
        private static string GetPlatformBundleResourcePath()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "Peldevik.LightsAndDecor.mld_windows";
                default:
                    return "Peldevik.LightsAndDecor.mld_windows"; // Default
            }
        }

        void OnDestroy()
        {
            PrefabManager.OnPrefabsRegistered -= OnPrefabsRegistered;
            bedInteractionHarmony?.UnpatchSelf();
        }

        private void OnPrefabsRegistered()
        {
            StartCoroutine(DelayedRegister(relicsBundle));
        }

        /// <summary>
        /// Polls once per frame with yield return null and has no timeout, so it keeps waiting for
        /// as long as ZNetScene.instance stays null.
        /// </summary>
        private IEnumerator DelayedRegister(AssetBundle bundle)
        {
            // Wait for ZNetScene to be ready
            while (ZNetScene.instance == null)
            {
                yield return null;
            }
            RelicRegistrar.RegisterAllRelics(bundle);
        }

    }

    /// <summary>
    /// Utility for loading AssetBundles embedded within the DLL.
    /// </summary>
    public static class EmbeddedAssetBundleLoader
    {
        /// <summary>
        /// Loads an AssetBundle from an embedded resource in the DLL.
        /// </summary>
        /// <param name="resourcePath">Full resource path (e.g., "ModName.AssetBundles.mybundle")</param>
        /// <returns>Loaded AssetBundle, or null if loading failed</returns>
        public static AssetBundle LoadBundle(string resourcePath)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no embedded resource has exactly this
            // name, which the check below handles.
            using (Stream stream = executingAssembly.GetManifestResourceStream(resourcePath))
            {
                if (stream == null)
                {
                    Debug.LogError($"AssetBundle resource not found: {resourcePath}");
                    return null;
                }
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The whole resource is buffered because AssetBundle.LoadFromMemory takes a
                    // byte array; ToArray then copies the buffer once more.
                    stream.CopyTo(memoryStream);
                    return AssetBundle.LoadFromMemory(memoryStream.ToArray());
                }
            }
        }
    }

    /// <summary>
    /// Data structure for registering a relic piece.
    /// </summary>
    public class RelicRegistration
    {
        public string PrefabName;
        public string DisplayName;
        public RequirementConfig[] Requirements;
        public string Description;
        public string Category;
        public int Comfort;

        /// <summary>
        /// The requirements array is stored as given, not copied, and comfort defaults to 0 when
        /// omitted.
        /// </summary>
        public RelicRegistration(string prefab, string display, RequirementConfig[] reqs, string desc, string cat, int comfort = 0)
        {
            PrefabName = prefab;
            DisplayName = display;
            Requirements = reqs;
            Description = desc;
            Category = cat;
            Comfort = comfort;
        }
    }
}
