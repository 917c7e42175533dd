using System;
using System.Collections.Generic;
using System.IO;
using AdminToolEpicLoot;
using UnityEngine;

// The game's and the plug-ins' state is static, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// A hosting player's game with both plug-ins, woken once as the loader wakes them. Tests that spawn
    /// objects take them out of the scene again when disposed.
    /// </summary>
    public abstract class Game : IDisposable
    {
        public static readonly string Data = Directory.CreateTempSubdirectory("security-tests").FullName;
        public static readonly string CheatDll = Path.Combine(Data, "plugins", "Cheat.dll");
        private readonly List<GameObject> spawned = new();

        static Game()
        {
            Application.persistentDataPath = Data;
            Directory.CreateDirectory(Path.GetDirectoryName(CheatDll));
            File.WriteAllText(CheatDll, "");
            ZNet.m_isServer = true;
            ZNet.m_instance = new ZNet();
            ZNet.m_world = new World { m_name = "Meadows" };
            ZRoutedRpc.instance = new ZRoutedRpc(1L, 1L);
            Chat.m_instance = new Chat();
            Console.m_instance = new Console();
            GameCamera.instance = new GameCamera();
            GameObject manager = new GameObject("BepInEx_Manager");
            manager.AddComponent<ZalleVan.ZalleVan>();
            manager.AddComponent<AdminTool>();
        }

        /// <summary>Loads the world: a new router, one frame for Update, then the zone system starts.</summary>
        protected static void StartZoneSystem()
        {
            ZRoutedRpc.instance = new ZRoutedRpc(1L, 1L);
            PlayerLoop.Frame();
            new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
            PlayerLoop.Frame();
        }

        /// <summary>Runs a frame in which the controls with these texts are clicked.</summary>
        protected static void Frame(params string[] clicks)
        {
            GUI.clicks.UnionWith(clicks);
            PlayerLoop.Frame();
        }

        protected static string Log(Action action)
        {
            TextWriter console = System.Console.Out;
            StringWriter log = new StringWriter();
            System.Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(console);
            }
            return log.ToString();
        }

        protected T Spawn<T>(string name, float x, float y, float z) where T : Hoverable, new()
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.position = new Vector3(x, y, z);
            spawned.Add(gameObject);
            T component = gameObject.AddComponent<T>();
            component.m_name = name;
            return component;
        }

        protected Player SpawnLocalPlayer()
        {
            Player.m_localPlayer = Spawn<Player>("Ann", 0f, 0f, 0f);
            Player.m_localPlayer.m_playerID = 1L;
            Player.m_localPlayer.gameObject.AddComponent<PlayerController>();
            return Player.m_localPlayer;
        }

        public void Dispose()
        {
            spawned.ForEach(UnityEngine.Object.Destroy);
            Player.m_localPlayer = null;
        }
    }
}
