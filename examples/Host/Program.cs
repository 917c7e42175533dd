// The host start: does what the plug-in loader (BepInEx) and the engine (Unity) do for the two parts,
// and no more. "server" runs a dedicated server; "client" a player who hosts the world, with a camera,
// characters, pickables, drops and deposits. It prints the log and, whenever it changes, what GUI drew.
//   server|client [--data DIR] [--frames N] [--input FRAME:CONTROL-OR-KEY]... [--debugfly]
//                 [--peer-version VERSION] [--report TEXT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AdminToolEpicLoot;
using UnityEngine;

string Option(string name, string fallback) => Array.IndexOf(args, name) is var i and >= 0 ? args[i + 1] : fallback;

bool client = args.FirstOrDefault() == "client";
Application.persistentDataPath = Path.GetFullPath(Option("--data", "data"));
Directory.CreateDirectory(Application.persistentDataPath);
int frames = int.Parse(Option("--frames", "700"));
ILookup<int, string> inputs = args.Select((arg, i) => (arg, i)).Where(a => a.arg == "--input")
    .Select(a => args[a.i + 1].Split(':', 2)).ToLookup(input => int.Parse(input[0]), input => input[1]);

// The game starts its server, then the loader adds each plug-in to one object, which sends it Awake.
ZNet.m_isServer = true;
ZNet.m_instance = new ZNet { m_dedicated = !client };
ZRoutedRpc.instance = new ZRoutedRpc(1L, 1L);
GameObject manager = new GameObject("BepInEx_Manager");
manager.AddComponent<ZalleVan.ZalleVan>();
manager.AddComponent<AdminTool>();

T Spawn<T>(string name, float x, float y, float z) where T : Hoverable, new()
{
    GameObject gameObject = new GameObject(name);
    gameObject.transform.position = new Vector3(x, y, z);
    T spawned = gameObject.AddComponent<T>();
    spawned.m_name = name;
    return spawned;
}

void LoadWorld()
{
    ZNet.m_world = new World { m_name = "Meadows" };
    new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
    if (!client)
    {
        return;
    }
    Chat.m_instance = new Chat();
    Console.m_instance = new Console();
    GameCamera.instance = new GameCamera();
    foreach (string word in new[] { "raspberries", "flint", "wood" })
    {
        Localization.instance.m_translations["$item_" + word] = char.ToUpper(word[0]) + word.Substring(1);
    }
    Camera.main = new GameObject("Main Camera").AddComponent<Camera>();
    Camera.main.transform.position = new Vector3(0f, 1.6f, 0f);
    Player.m_localPlayer = Spawn<Player>("Ann", 0f, 0f, 0f);
    Player.m_localPlayer.m_playerID = 1L;
    Player.m_localPlayer.m_debugFly = args.Contains("--debugfly");
    Player.m_localPlayer.gameObject.AddComponent<PlayerController>();
    Spawn<Player>("Bob", 0f, 0f, 10f).m_playerID = 2L;
    Spawn<Character>("Greyling", 3f, 0f, 8f).m_faction = Character.Faction.ForestMonsters;
    Spawn<Character>("Deer", -3f, 0f, 12f).m_faction = Character.Faction.AnimalsVeg;
    Spawn<Character>("Neck", 0.5f, 1f, 1f).m_faction = Character.Faction.AnimalsVeg;
    Spawn<Pickable>("$item_raspberries", 2f, 0f, 6f);
    Spawn<PickableItem>("$item_flint", -2f, 0f, 7f);
    Spawn<ItemDrop>("$item_wood", 1f, 0f, 4f);
    Spawn<MineRock5>("$piece_deposit_copper", -4f, 0f, 15f);
}

// A remote client that connects, sends its version and perhaps a report, and leaves at the end.
ZNetPeer peer = new ZNetPeer(new ZRpc(new ZSocket("client-2")));
void Connect()
{
    ZRpc remote = new ZRpc(new ZSocket("server"));
    ZRpc.Connect(peer.m_rpc, remote);
    remote.Register<int>("Error", (rpc, error) => System.Console.WriteLine($"client-2 was refused: Error {error}"));
    ZNet.instance.OnNewConnection(peer);
    ZPackage version = new ZPackage();
    version.Write(Option("--peer-version", ZalleVan.ZalleVan.version));
    remote.Invoke("RPC_Renberex_AntiCheat_Version", version);
    if (Option("--report", null) is string report)
    {
        ZPackage message = new ZPackage();
        message.Write(report);
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "RPC_SendMessage", message);
    }
}

List<Drawn> shown = new List<Drawn>();
for (int frame = 1; frame <= frames; frame++)
{
    if (frame == 2)
    {
        LoadWorld();
    }
    if (frame == 3)
    {
        Connect();
    }
    foreach (string input in inputs[frame])
    {
        if (Enum.TryParse(input, out KeyCode key))
        {
            Input.keysDown.Add(key);
        }
        else
        {
            GUI.clicks.Add(input);
        }
    }
    PlayerLoop.Frame();
    Thread.Sleep(1000 / 60);
    if (!GUI.drawn.SequenceEqual(shown))
    {
        shown = GUI.drawn.ToList();
        System.Console.WriteLine($"-- frame {frame}, GUI drew {shown.Count}:");
        shown.ForEach(d => System.Console.WriteLine($"   {d.kind} '{d.text}' at ({d.rect.x:0.#}, {d.rect.y:0.#}) size {d.rect.width:0.#}x{d.rect.height:0.#} colour {d.color.r:0.#},{d.color.g:0.#},{d.color.b:0.#}"));
    }
}
ZNet.instance.Disconnect(peer);
