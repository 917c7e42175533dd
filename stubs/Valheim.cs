// Stand-in for the game (Valheim): only the types and members that the two parts and the host start
// call. ZPackage really writes and reads its values in order; ZRoutedRpc and ZRpc really deliver calls
// to the handlers registered by name, within this one process. Methods that the parts patch are kept
// from being inlined, so that their patches run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>What the game shows under the crosshair: a name.</summary>
public class Hoverable : MonoBehaviour
{
    public string m_name;

    public string GetHoverName() => m_name;
}

public class Character : Hoverable
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters }

    public Faction m_faction;
    public float m_health = 100f;

    public static List<Character> GetAllCharacters() => UnityEngine.Object.FindObjectsOfType<Character>().ToList();

    public bool IsPlayer() => this is Player;

    public bool IsMonsterFaction() => m_faction == Faction.ForestMonsters;

    /// <summary>The top of the head, 2 units above the feet.</summary>
    public Vector3 GetTopPoint() => transform.position with { y = transform.position.y + 2f };

    public void Damage(HitData hit) => m_health -= hit.m_damage.m_damage;
}

public class Player : Character
{
    public static Player m_localPlayer;
    public long m_playerID;
    public bool m_debugFly;
    public bool m_ghostMode;
    public float m_maxCarryWeight = 300f;

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_name;
}

public class PlayerController : MonoBehaviour
{
}

public class Pickable : Hoverable
{
}

public class PickableItem : Hoverable
{
}

public class ItemDrop : Hoverable
{
}

public class MineRock5 : Hoverable
{
}

public class HitData
{
    public DamageTypes m_damage;

    public struct DamageTypes
    {
        public float m_damage;
    }
}

public class Localization
{
    public static Localization instance = new();
    public readonly Dictionary<string, string> m_translations = new();

    public string Localize(string text) => m_translations.GetValueOrDefault(text, text);
}

public class GameCamera
{
    public static GameCamera instance;
    public bool m_freeFly;
}

public class GuiInputField
{
    public string text = "";
}

public class Console
{
    public static Console m_instance;
    public GuiInputField m_input = new();
}

public class Chat
{
    public static Chat m_instance;
    public GuiInputField m_input = new();

    public void AddString(string user, string text, Talker.Type type) => Debug.Log($"[Chat] {user}{text}");
}

public class Talker
{
    public enum Type { Normal }
}

public class Minimap
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExploreAll()
    {
    }
}

/// <summary>The engine sends Start when the world has loaded.</summary>
public class ZoneSystem : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }
}

public class World
{
    public string m_name;
}

public class ZNet
{
    public static ZNet m_instance;
    public static bool m_isServer;
    public static World m_world;
    public bool m_dedicated;

    /// <summary>The admins' peer IDs, one a line in adminlist.txt in the data folder.</summary>
    public readonly List<string> m_adminList = new();

    public ZNet()
    {
        string adminList = Path.Combine(Application.persistentDataPath, "adminlist.txt");
        if (File.Exists(adminList))
        {
            m_adminList.AddRange(File.ReadAllLines(adminList));
        }
    }

    public static ZNet instance => m_instance;

    public bool IsServer() => m_isServer;

    public bool IsDedicated() => m_dedicated;

    /// <summary>A peer has connected. The stand-in keeps no list of peers.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Disconnect(ZNetPeer peer)
    {
    }
}

public record ZSocket(string hostName)
{
    public string GetHostName() => hostName;
}

public class ZNetPeer(ZRpc rpc)
{
    public ZRpc m_rpc = rpc;
}

/// <summary>One end of a connection: Invoke calls the handler registered under that name at the other end.</summary>
public class ZRpc(ZSocket socket)
{
    public ZSocket m_socket = socket;
    private ZRpc m_remote;
    private readonly Dictionary<string, Action<ZRpc, object>> m_functions = new();

    /// <summary>Joins two ends, as the network does when a peer connects.</summary>
    public static void Connect(ZRpc a, ZRpc b)
    {
        a.m_remote = b;
        b.m_remote = a;
    }

    public void Register<T>(string name, Action<ZRpc, T> f) => m_functions[name] = (rpc, value) => f(rpc, (T)value);

    public void Invoke(string method, params object[] parameters)
    {
        if (m_remote != null && m_remote.m_functions.TryGetValue(method, out var f))
        {
            f(m_remote, parameters[0] is ZPackage pkg ? new ZPackage(pkg.GetArray()) : parameters[0]);
        }
    }
}

/// <summary>
/// Routes calls between peers by ID. Only this process's own peer is here: a call to its ID reaches
/// every handler registered under that name (a hosting player's server and client share this instance),
/// each with its own copy of the package. A call to any other peer leaves the process and is not seen.
/// </summary>
public class ZRoutedRpc(long id, long serverPeerID)
{
    public static ZRoutedRpc instance;
    private readonly Dictionary<string, Action<long, ZPackage>> m_functions = new();

    public long GetServerPeerID() => serverPeerID;

    public void Register<T>(string name, Action<long, T> f) where T : ZPackage =>
        m_functions[name] = m_functions.GetValueOrDefault(name) + ((sender, pkg) => f(sender, (T)pkg));

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (targetPeerID != id || !m_functions.TryGetValue(methodName, out var handlers))
        {
            return;
        }
        foreach (Action<long, ZPackage> handler in handlers.GetInvocationList())
        {
            handler(id, new ZPackage(((ZPackage)parameters[0]).GetArray()));
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_stream.Write(data);
        m_stream.Position = 0;
    }

    public void Write(string data) => m_writer.Write(data);

    public void Write(int data) => m_writer.Write(data);

    public void Write(bool data) => m_writer.Write(data);

    public string ReadString() => m_reader.ReadString();

    public int ReadInt() => m_reader.ReadInt32();

    public bool ReadBool() => m_reader.ReadBoolean();

    public byte[] GetArray() => m_stream.ToArray();
}
