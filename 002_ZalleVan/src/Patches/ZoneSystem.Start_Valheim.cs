using HarmonyLib;

namespace Patches;

/// <summary>
///     Registers the message RPC and the answers to the client's requests on the server.
/// </summary>
[HarmonyPatch]
public abstract partial class ServerBypassCheck
{
    [HarmonyPatch(typeof(ZoneSystem), nameof(ZoneSystem.Start))]
    private static void Prefix()
    {
        // check if we are server
        var server = ZNet.m_isServer;

        if (!server) return;

        // register the RPC SendMessage with the ZRoutedRpc instance. Call RPC_SendMessage when invoked.
        ZRoutedRpc.instance.Register<ZPackage>("RPC_SendMessage", RPC_SendMessage);
        ZRoutedRpc.instance.Register<ZPackage>(nameof(RPC_AdminRequestAntiCheatBypass), RPC_AdminRequestAntiCheatBypass);
        ZRoutedRpc.instance.Register<ZPackage>(nameof(RPC_ModRequestAntiCheatBypass), RPC_ModRequestAntiCheatBypass);
        ZRoutedRpc.instance.Register<ZPackage>(nameof(RPC_RequestTestConnectionAntiCheat), RPC_RequestTestConnectionAntiCheat);
        ZRoutedRpc.instance.Register<ZPackage>(nameof(RPC_RequestLoadedDLLS), RPC_RequestLoadedDLLS);
    }
}
