/*
 * Exercises the anti-cheat plug-in woken once by Game. It covers the map-reveal patch, the
 * server's settings files, the client scan notice, the bypass lists, banned-DLL detection, the
 * attribute walk, webhook reports and the version handshake. The constructor clears the static
 * flags and blanks the key and webhook files, so each test starts with nothing banned and no
 * addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Mono.Cecil;
using UnityEngine;
using Xunit;
using ZalleVan;

namespace Security.Tests
{
    public class AntiCheatTests : Game
    {
        /// <summary>
        /// Both settings files live in a ZalleVan folder under the temporary persistent data path.
        /// </summary>
        private static readonly string KeyList = Path.Combine(Data, "ZalleVan", "KeyList.txt");
        private static readonly string WebhookUrl = Path.Combine(Data, "ZalleVan", "WebhookURL.txt");

        public AntiCheatTests()
        {
            ZalleVan.ZalleVan.adminbypassedUser = ZalleVan.ZalleVan.modbypassedUser = false;
            ZalleVan.ZalleVan.bannedDLL = ZalleVan.ZalleVan.exploreAll = false;
            Directory.CreateDirectory(Path.Combine(Data, "ZalleVan"));
            File.WriteAllText(KeyList, "");
            File.WriteAllText(WebhookUrl, "");
        }

        [Fact]
        public void AwakeSetsTheLogAppliesThePatchesAndCollectsTheDlls()
        {
            Assert.NotNull(ZalleVan.ZalleVan.logger);
            // Game's static constructor writes Cheat.dll into the plugins folder, where the
            // plug-in collects it.
            Assert.Contains(CheatDll, ZalleVan.ZalleVan.clientFoundDLLs);

            // Revealing the map on any minimap sets the flag through the plug-in's patch.
            new Minimap().ExploreAll();
            Assert.True(ZalleVan.ZalleVan.exploreAll);

            // Only a user bypassed by both admin and mod may reveal the map unflagged.
            ZalleVan.ZalleVan.exploreAll = false;
            ZalleVan.ZalleVan.adminbypassedUser = ZalleVan.ZalleVan.modbypassedUser = true;
            new Minimap().ExploreAll();
            Assert.False(ZalleVan.ZalleVan.exploreAll);
        }

        [Fact]
        public void ServerCreatesMissingSettingsKeepsEditedOnesAndRereadsThem()
        {
            File.Delete(KeyList);
            // A frame run as a client must not recreate the deleted file. The next frame, run as
            // the server, does.
            ZNet.m_isServer = false;
            PlayerLoop.Frame();
            ZNet.m_isServer = true;
            Assert.False(File.Exists(KeyList));

            PlayerLoop.Frame();
            Assert.True(File.Exists(KeyList));

            File.WriteAllLines(KeyList, new[] { "Cheat.DLL", "Other.dll" });
            File.WriteAllLines(WebhookUrl, new[] { "http://localhost/Hook" });
            PlayerLoop.Frame();
            // The file keeps its text as written, but the list read back from it is lower-cased:
            // "Cheat.DLL" becomes "cheat.dll".
            Assert.Equal(new[] { "Cheat.DLL", "Other.dll" }, File.ReadAllLines(KeyList));
            Assert.Equal(new[] { "cheat.dll", "other.dll" }, ZalleVan.ZalleVan.listDLL);
            Assert.Equal(new[] { "http://localhost/Hook" }, ZalleVan.ZalleVan.webhookLink);
        }

        [Fact]
        public void ClientScanThatFindsDebugFlyShowsTheNotice()
        {
            Player player = SpawnLocalPlayer();
            player.m_debugFly = true;
            string notice = null;
            // The client scan is periodic, so frames are run until a FOUND CHEAT button appears,
            // up to 1100 of them.
            for (int frame = 0; frame < 1100 && notice == null; frame++)
            {
                PlayerLoop.Frame();
                notice = GUI.drawn.FirstOrDefault(d => d.kind == "Button" && d.text.StartsWith("FOUND CHEAT"))?.text;
            }

            // The expected text is built from the same lookup the plug-in uses for its notice.
            Assert.Equal("FOUND CHEAT: " + SingletonHolder58.Td(4264, SingletonHolder58.Instance), notice);
            // Finding the cheat also disables the player's controller.
            Assert.False(player.GetComponent<PlayerController>().enabled);
        }

        [Fact]
        public void BypassRequestsClearOnlyPlayersTheServerLists()
        {
            // The mod bypass file path joins the data path, a looked-up piece and the plug-in's
            // file name.
            string modBypass = Application.persistentDataPath + SingletonHolder58.Td(722, SingletonHolder58.Instance) + ZalleVan.ZalleVan.modbypassFileName;
            try
            {
                // With no admins and no bypass file, neither flag is set, but the connection test
                // response is still logged.
                string log = Log(StartZoneSystem);
                Assert.False(ZalleVan.ZalleVan.adminbypassedUser || ZalleVan.ZalleVan.modbypassedUser);
                Assert.Contains("Retrieved Test Connection Response", log);

                // Listing id 1 on the admin list and in the bypass file sets both flags. The extra
                // "7" is only filler.
                ZNet.instance.m_adminList.Add("1");
                File.WriteAllLines(modBypass, new[] { "7", "1" });
                StartZoneSystem();
                Assert.True(ZalleVan.ZalleVan.adminbypassedUser && ZalleVan.ZalleVan.modbypassedUser);
            }
            finally
            {
                // The admin list and the bypass file outlive the test, so they are cleared even
                // when an assertion fails.
                ZNet.instance.m_adminList.Clear();
                File.Delete(modBypass);
            }
        }

        [Fact]
        public void LoadedDllsListedInKeyListAreFlagged()
        {
            File.WriteAllLines(KeyList, new[] { "other.dll" });
            StartZoneSystem();
            Assert.False(ZalleVan.ZalleVan.bannedDLL);

            // Matching ignores case: the upper-case name is still flagged, and the name used is
            // stored lower-cased.
            File.WriteAllLines(KeyList, new[] { "other.dll", CheatDll.ToUpper() });
            StartZoneSystem();
            Assert.True(ZalleVan.ZalleVan.bannedDLL);
            Assert.Equal(CheatDll.ToLower(), ZalleVan.ZalleVan.dllUsed);
        }

        [Fact]
        public void AttributeWalkStopsAtABaseThatDoesNotResolve()
        {
            ModuleDefinition module = ModuleDefinition.CreateModule("Plugins", ModuleKind.Dll);
            // The base type refers to a type that is in no loaded module. The private generic
            // method is invoked through reflection, and the walk up the base types must end empty
            // instead of throwing.
            TypeDefinition plugin = new TypeDefinition("Plugins", "Plugin", Mono.Cecil.TypeAttributes.Public, new TypeReference("Plugins", "Missing", module, module));
            object found = typeof(ZalleVan.ZalleVan).GetMethod("GetCustomAttributes", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(typeof(BepInEx.BepInPlugin)).Invoke(null, new object[] { plugin, true });
            Assert.Empty((IEnumerable<CustomAttribute>)found);
        }

        [Fact]
        public async Task ReportIsLoggedAndPostedToEachWebhookAddress()
        {
            // Binding to port 0 gets a free port from the system, which is released again for the
            // HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using HttpListener hook = new HttpListener();
            hook.Prefixes.Add($"http://127.0.0.1:{port}/");
            hook.Start();
            // The first line is no address and should only log a failure. The second line receives
            // the post.
            File.WriteAllLines(WebhookUrl, new[] { "not an address", $"http://127.0.0.1:{port}/hook" });
            StartZoneSystem();
            // Waiting begins before the report is sent, so the post cannot be missed.
            Task<HttpListenerContext> post = hook.GetContextAsync();

            ZPackage report = new ZPackage();
            report.Write("Ann-ZalleVan-1-ZalleVan-Meadows flying");
            string log = Log(() => ZRoutedRpc.instance.InvokeRoutedRPC(1L, "RPC_SendMessage", report));

            // The test fails if no post arrives within 20 seconds.
            HttpListenerContext posted = await post.WaitAsync(TimeSpan.FromSeconds(20));
            using (StreamReader body = new StreamReader(posted.Request.InputStream))
            {
                // The body is JSON whose content field is exactly the reported text.
                Assert.Equal("{\"content\":\"Ann-ZalleVan-1-ZalleVan-Meadows flying\"}", body.ReadToEnd());
            }
            // Closing the response lets the plug-in's request finish.
            posted.Response.Close();
            Assert.Contains("Ann-ZalleVan-1-ZalleVan-Meadows flying", log);
            Assert.Contains("Webhook post to not an address failed", log);
        }

        [Fact]
        public void PeerOfAnotherVersionIsRefusedAndAMatchingOneIsValidatedUntilItLeaves()
        {
            ZNetPeer peer = new ZNetPeer(new ZRpc(new ZSocket("client-2")));
            ZRpc remote = new ZRpc(new ZSocket("server"));
            // The remote end stands in for the other side of the connection and records what the
            // server sends it.
            ZRpc.Connect(peer.m_rpc, remote);
            string serverVersion = null;
            int error = 0;
            remote.Register<ZPackage>("RPC_Renberex_AntiCheat_Version", (rpc, pkg) => serverVersion = pkg.ReadString());
            remote.Register<int>("Error", (rpc, code) => error = code);
            void SendVersion(string version)
            {
                ZPackage pkg = new ZPackage();
                pkg.Write(version);
                remote.Invoke("RPC_Renberex_AntiCheat_Version", pkg);
            }

            // A new connection makes the server send its version right away.
            ZNet.instance.OnNewConnection(peer);
            Assert.Equal(ZalleVan.ZalleVan.version, serverVersion);

            SendVersion("0.9");
            // A mismatched version is answered with error 3, and the peer is not validated.
            Assert.Equal(3, error);
            Assert.DoesNotContain(peer.m_rpc, RpcHandlers._validatedPeers);

            SendVersion(ZalleVan.ZalleVan.version);
            Assert.Contains(peer.m_rpc, RpcHandlers._validatedPeers);
            // A matching version validates the peer, and disconnecting removes it again.
            ZNet.instance.Disconnect(peer);
            Assert.DoesNotContain(peer.m_rpc, RpcHandlers._validatedPeers);
        }
    }
}
