// The start: plays the loader's part (BepInEx creates the plug-in, its config file under BepInEx/config)
// and the game's (its prefabs and scene) on the stand-ins, then prints what the add-on put on the Hammer.
using System;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace Peldevik.LightsAndDecor.Example
{
    public static class Host
    {
        /// <summary>The game's prefabs sit under this inactive object, so they do not run.</summary>
        public static readonly GameObject Prefabs = Inactive("GamePrefabs");
        public static readonly Shader ParticleShader = new Shader("Particles/Standard Unlit", "_Color");
        public static readonly Shader SmokeShader = new Shader("Custom/Smoke", "_Color");

        public static GameObject Inactive(string name)
        {
            var inactive = new GameObject(name);
            inactive.SetActive(false);
            return inactive;
        }

        public static GameObject Add(string name, Transform parent, params Type[] components)
        {
            var part = new GameObject(name);
            part.transform.SetParent(parent, false);
            foreach (Type component in components) part.AddComponent(component);
            return part;
        }

        private static void Paint(GameObject part, string material, Shader shader) =>
            part.GetComponent<Renderer>().sharedMaterial = new Material(shader) { name = material };

        /// <summary>A puff as the game's SmokeBall: a Smoke with a mesh, its material and a body.</summary>
        public static GameObject Puff(string name)
        {
            GameObject puff = Add(name, Prefabs.transform, typeof(Smoke), typeof(MeshRenderer), typeof(MeshFilter), typeof(Rigidbody));
            Paint(puff, "smoke", SmokeShader);
            puff.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = "smoke_sphere" };
            return puff;
        }

        /// <summary>A fire as the game's hearths: flame and smoke particles, and a smoke spawner.</summary>
        public static GameObject Fire(string name, GameObject puff)
        {
            GameObject fire = Add(name, Prefabs.transform, typeof(Piece), typeof(Fireplace));
            Paint(Add("flames", fire.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer)), "flame", ParticleShader);
            Paint(Add("smoke", fire.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer)), "smoke_particles", ParticleShader);
            Add("SmokeSpawner", fire.transform, typeof(SmokeSpawner)).GetComponent<SmokeSpawner>().m_smokePrefab = puff;
            return fire;
        }

        /// <summary>The game's prefabs that the add-on looks up.</summary>
        public static GameObject[] GamePrefabs()
        {
            GameObject candle = Add("Candle_resin_bogwitch", Prefabs.transform, typeof(Piece));
            GameObject high = Add("high", candle.transform, typeof(Light));
            Paint(Add("flame", high.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer)), "flame", ParticleShader);
            Add("full", candle.transform, typeof(MeshRenderer), typeof(MeshFilter));
            GameObject smokeBall = Puff("SmokeBall");
            return new[] { candle, Fire("hearth", smokeBall), Fire("fire_pit", smokeBall), smokeBall };
        }

        /// <summary>Creates the plug-in as BepInEx does, on a GameObject of its own.</summary>
        public static NorreLio LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<NorreLio>();

        /// <summary>Brings the game's scene up: ZNetScene wakes holding the game's prefabs.</summary>
        public static ZNetScene StartScene(GameObject[] prefabs)
        {
            GameObject scene = Inactive("_NetScene");
            var netScene = scene.AddComponent<ZNetScene>();
            netScene.m_prefabs.AddRange(prefabs);
            scene.SetActive(true);
            return netScene;
        }

        public static void Main()
        {
            LoadPlugin();
            StartScene(GamePrefabs());
            for (int frame = 0; frame < 600 && PieceManager.Instance.Pieces.Count == 0; frame++) EngineLoop.RunFrame();
            Console.WriteLine($"Hammer categories: {string.Join(", ", PieceManager.Instance.Categories)}");
            foreach (var piece in PieceManager.Instance.Pieces)
            {
                Console.WriteLine($"{piece.PieceTable} / {piece.Category}: {piece.Piece.m_name} ({piece.PiecePrefab.name}), comfort {piece.Piece.m_comfort}, " +
                                  "needs " + string.Join(", ", piece.Requirements.Select(requirement => $"{requirement.Amount} {requirement.Item}")));
            }
        }
    }
}
