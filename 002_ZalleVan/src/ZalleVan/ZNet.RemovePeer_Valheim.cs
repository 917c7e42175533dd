using HarmonyLib;

namespace ZalleVan;

/// <summary>
///     This patches ZNet.Disconnect and, on the server, removes the peer from the validated peers list.
/// </summary>
[HarmonyPatch(typeof(ZNet), nameof(ZNet.Disconnect))]
public abstract class RemoveDisconnectedPeerFromVerified
{
    private static void Prefix(ZNetPeer peer, ref ZNet __instance)
    {
        var isServer = __instance.IsServer();

        if (isServer)
        {
            ZalleVan.logger.LogWarning(
                $"Player {peer.m_rpc.m_socket.GetHostName()} disconnected and was removed from the validated peers");
            RpcHandlers._validatedPeers.Remove(peer.m_rpc);
        }
    }
}
