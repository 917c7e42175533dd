/*
 * On each new connection, a version-check RPC is registered on that peer's connection and the
 * local version string is sent to the other end. The handler compares the incoming version with
 * the local one by exact string match. On a mismatch it stores a connection error and, on the
 * server, invokes "Error" with code 3. On a match, the server adds the connection to a static list
 * of validated peers that other code can read or change.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace ZalleVan;

public abstract class RpcHandlers
{
    public static List<ZRpc> _validatedPeers = new();

    public static void RPC_Renberex_AntiCheat_Version(ZRpc rpc, ZPackage pkg)
    {
        var rpcVersion = pkg.ReadString();

        if (ZNet.instance.IsServer())
            ZalleVan.logger.LogWarning($"Version check from client, mod version {rpcVersion}, checking");
        else
            ZalleVan.logger.LogWarning($"Version check from server, mod version {rpcVersion}, checking");

        // The comparison is exact, so "1.0" and "1.0.0" count as a mismatch.
        if (rpcVersion != ZalleVan.version)
        {
            ZalleVan.connectionError = $"Valheim player joined using mod version {rpcVersion}";

            if (ZNet.instance.IsServer())
            {
                ZalleVan.logger.LogError(
                    $"Player {rpc.m_socket.GetHostName()} denied for running invalid ZalleVan Version. Application will exit, bye!");
                rpc.Invoke("Error", 3);
            }
        }
        else if (!ZNet.instance.IsServer())
        {
            ZalleVan.logger.LogWarning("Received the same version from the server!");
            ZalleVan.logger.LogWarning($"Server mod version {rpcVersion}");
        }
        else
        {
            ZalleVan.logger.LogWarning($"Peer {rpc.m_socket.GetHostName()} Authenticating");
            // The list does not check for duplicates, so a second matching message on the same
            // connection adds it again.
            _validatedPeers.Add(rpc);
        }
    }
}

/// <summary>
///     When a peer connects, registers the version check on its connection and sends it the own version.
/// </summary>
[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
public abstract class RegisterVersionCheck
{
    private static void Prefix(ZNetPeer peer)
    {
        // The handler is registered before the version is sent, so this side can already answer
        // the peer's own version message.
        peer.m_rpc.Register<ZPackage>(nameof(RpcHandlers.RPC_Renberex_AntiCheat_Version), RpcHandlers.RPC_Renberex_AntiCheat_Version);
        var pkg = new ZPackage();
        pkg.Write(ZalleVan.version);
        peer.m_rpc.Invoke(nameof(RpcHandlers.RPC_Renberex_AntiCheat_Version), pkg);
    }
}
