/*
 * Runs on every non-dedicated game when its zone system starts: it registers the RPC_ handlers in
 * this class with the routed RPC system, then sends the server three empty requests and a list of
 * the DLLs the client found. Replies come back through the Event handlers. Each of these first
 * checks that the sender is the server peer, except the test-connection handler, which skips that
 * check. They then set the admin flag, the mod flag or the banned-DLL flags on ZalleVan, which
 * other code reads.
 */
using System;
using System.Linq;
using HarmonyLib;
using BepInEx;
using UnityEngine;

namespace ZalleVan
{
    /// <summary>
    /// This file handles client response to remote procedural calls from the server including bypass checks.
    /// </summary>
    [HarmonyPatch]
    public class ClientBypassCheck
    {
        /// <summary>
        /// When the zone system starts on a client (any game but a dedicated server), registers each RPC_
        /// handler here under its own name and sends the server the requests. Runs after the server's
        /// prefix, so a hosting player's server answers them.
        /// </summary>
        [HarmonyPatch(typeof(ZoneSystem), nameof(ZoneSystem.Start))]
        private static void Postfix()
        {
            // Only a machine that plays the game needs these handlers, so a dedicated server
            // returns here.
            if (ZNet.instance.IsDedicated()) return;

            // GetMethods returns only public methods, so every public RPC_ method here is
            // registered, including the empty request handlers.
            foreach (var method in typeof(ClientBypassCheck).GetMethods().Where(m => m.Name.StartsWith("RPC_")))
            {
                // Each handler is registered under its own method name, which must match the name
                // the other side passes to InvokeRoutedRPC.
                ZRoutedRpc.instance.Register(method.Name, method.CreateDelegate<Action<long, ZPackage>>());
            }

            long server = ZRoutedRpc.instance.GetServerPeerID();
            ZRoutedRpc.instance.InvokeRoutedRPC(server, nameof(RPC_AdminRequestAntiCheatBypass), new ZPackage());
            ZRoutedRpc.instance.InvokeRoutedRPC(server, nameof(RPC_ModRequestAntiCheatBypass), new ZPackage());
            ZRoutedRpc.instance.InvokeRoutedRPC(server, nameof(RPC_RequestTestConnectionAntiCheat), new ZPackage());
            ZPackage dlls = new ZPackage();
            // The package is laid out as a count followed by that many entries, in list order; an
            // empty list sends just 0.
            dlls.Write(ZalleVan.clientFoundDLLs.Count);
            ZalleVan.clientFoundDLLs.ForEach(dlls.Write);
            ZRoutedRpc.instance.InvokeRoutedRPC(server, nameof(RPC_RequestLoadedDLLS), dlls);
        }

        public static void RPC_AdminRequestAntiCheatBypass(long sender, ZPackage pkg)
        {
        }

        public static void RPC_RequestTestConnectionAntiCheat(long sender, ZPackage pkg)
        {
        }

        public static void RPC_ModRequestAntiCheatBypass(long sender, ZPackage pkg)
        {
        }

        public static void RPC_RequestLoadedDLLS(long sender, ZPackage pkg)
        {
        }

        public static void RPC_RequestAntiCheatBypass(long sender, ZPackage pkg)
        {
        }

        public static void RPC_RequestBadRequestMsgAntiCheat(long sender, ZPackage pkg)
        {
        }

        public static void RPC_AdminEventAntiCheatBypass(long sender, ZPackage pkg)
        {
            // Replies from any peer other than the server are ignored, so only the server can set
            // this flag.
            if(sender != ZRoutedRpc.instance.GetServerPeerID()) return;

            ZalleVan.logger.LogInfo("Anticheat Admin Check Confirmed!");
            
            Chat.m_instance.AddString("[Server]", " ZalleVan Server Confirmed!", Talker.Type.Normal);

            ZalleVan.adminbypassedUser = true; // Bypass check
        }
        public static void RPC_EventTestConnectionAntiCheat(long sender, ZPackage pkg)
        {
            ZalleVan.logger.LogInfo("Retrieved Test Connection Response from Client!");
        }
        public static void RPC_ModEventAntiCheatBypass(long sender, ZPackage pkg)
        {
            if(sender != ZRoutedRpc.instance.GetServerPeerID()) return;

            ZalleVan.logger.LogInfo("Anticheat Client Check Confirmed!");
            
            Chat.m_instance.AddString("[Server]", " ZalleVan Server Confirmed!", Talker.Type.Normal);

            ZalleVan.modbypassedUser = true; // Bypass check
        }
        public static void RPC_EventLoadedDLLS(long sender, ZPackage pkg)
        {
            // This line logs before the sender check, so it runs even for packages from other
            // peers.
            ZalleVan.logger.LogInfo("Loaded DLLs (ADMIN)");
            
            if(sender != ZRoutedRpc.instance.GetServerPeerID()) return;

            if (pkg != null)
            {
            
            // A count of 0 stops reading here; otherwise a bool and a string are read, in that
            // order.
            if(pkg.ReadInt() > 0)
            {

            bool dllBannedUsed = pkg.ReadBool();

            string dllbannedUsedText = pkg.ReadString();
                
                // For example, a reply of 1, true and "x.dll" sets bannedDLL and stores "x.dll" in
                // dllUsed; if the bool is false, neither field changes.
                if(dllBannedUsed)
                {
                    ZalleVan.bannedDLL = true;
                    ZalleVan.dllUsed = dllbannedUsedText;
                    return;
                }
            }
            
            }

        }
        
        public static void RPC_EventBadRequestMsgAntiCheat(long sender, ZPackage pkg)
        {
            if(sender != ZRoutedRpc.instance.GetServerPeerID()) return;

            // The && stops before ReadInt when pkg is null, and a count of 0 reads no message.
            if (pkg != null && pkg.ReadInt() > 0)
            {
                string badRequestText = pkg.ReadString();

                // An empty message adds nothing to chat.
                if (badRequestText != "")
                {
                    Chat.m_instance.AddString("[Server]", " <color=purple>ZalleVan</color> <color=blue>Badrequest</color>:<color=red> " + badRequestText + " </color> <color=yellow>This alert is unsafe!</color>", Talker.Type.Normal);
                }
            }
        }
        
    }

}
