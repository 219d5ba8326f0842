using System;
using System.IO;
using Peldevik.LightsAndDecor.Example;
using UnityEngine;
using Xunit;

// The stand-in world is static: one plug-in, one scene, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peldevik.LightsAndDecor.Tests
{
    /// <summary>
    /// The world the tests run in: the plug-in created as BepInEx creates it, its config file switching the
    /// bed off and asking for reduced smoke, then the game's scene brought up with the game's prefabs.
    /// </summary>
    internal static class Game
    {
        public static readonly NorreLio Plugin;
        public static readonly ZNetScene Scene;
        public static readonly HearthSmokeMode SmokeAtStart;

        static Game()
        {
            Directory.CreateDirectory("BepInEx/config");
            File.WriteAllText("BepInEx/config/Peldevik.LightsAndDecor.cfg", "[Hearth]\nSmoke = Reduced\n[Pieces]\nM_VikingBed = false\n");
            Plugin = Host.LoadPlugin();
            SmokeAtStart = RelicConfigManager.HearthSmoke.Value;
            Scene = Host.StartScene(Host.GamePrefabs());
        }

        public static GameObject Prefab(string name) => Scene.GetPrefab(name);

        /// <summary>What the action writes to the console, where Debug and the plug-in's Logger write.</summary>
        public static string Log(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }
    }
}
