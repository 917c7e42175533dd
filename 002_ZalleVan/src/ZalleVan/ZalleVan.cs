/*
 * Detects cheating on a game client and server and reacts to it, as a BepInEx plugin with Harmony
 * patches. Awake applies the patches, reads the startup flag into hideUI and, when that flag is
 * set, lists DLL file names under the persistent data folder. On a server that is ready, Update
 * seeds the ZalleVan folder's files and rereads the key and webhook lists each frame. LateUpdate
 * periodically scans loaded assemblies, running processes and the local player's state, reporting
 * each hit through MSG. On a hit it clears hideUI, so OnGUI then covers the screen with a button
 * that quits the game.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Mono.Cecil;
using UnityEngine;

namespace ZalleVan
{
    /// <summary>
    /// Registers the class with BepInEx under the id "ZalleVan", using the version constant below.
    /// </summary>
    [BepInPlugin("ZalleVan", "ZalleVan", version)]
    public class ZalleVan : BaseUnityPlugin
    {
        public const string version = "1.0.3";
        private static List<string> knownHashes = new List<string>();
        /// <summary>
        /// When true, Awake collects DLL names, LateUpdate may scan, and OnGUI draws nothing;
        /// LateUpdate sets it false on detection, which also stops further scans.
        /// </summary>
        private static bool hideUI = false;
        /// <summary>
        /// Picks the text of the full-screen button in GUIBUILDER.
        /// </summary>
        private static bool cheatFound = false;
        /// <summary>
        /// Read by LateUpdate together with modbypassedUser and dllUsed to decide whether a DLL hit
        /// is reported.
        /// </summary>
        public static bool bannedDLL = false;
        public static bool exploreAll = false;
        public static bool infStam = false;
        public static bool pluginsAlreadyLoaded = false;
        /// <summary>
        /// When true, LateUpdate never scans and the player checks are skipped.
        /// </summary>
        public static bool adminbypassedUser = false;
        public static bool modbypassedUser = false;
        public static string link;
        /// <summary>
        /// Filled each ready-server frame from WebhookURL.txt, one entry per line including blank
        /// lines.
        /// </summary>
        public static List<string> webhookLink = new List<string>();
        public static string foundDLLs = "";
        public static string connectionError = "";
        public static string dllUsed = SingletonHolder58.Td(5398, SingletonHolder58.Instance);
        public static string cheatUsed = "";
        /// <summary>
        /// Lowercased lines of KeyList.txt, reread each ready-server frame in Update.
        /// </summary>
        public static List<string> listDLL = new List<string>();
        private static List<string> dllPaths = new List<string>();
        /// <summary>
        /// File names, without folders, of every DLL found under the persistent data path in Awake.
        /// </summary>
        public static List<string> clientFoundDLLs = new List<string>();
        private static Rect MacroWindow = new Rect(0f, 0f, (float)Screen.width, (float)Screen.height);
        private static string uinput = "";
        public static string modbypassFileName = SingletonHolder58.Td(5410, SingletonHolder58.Instance);
        public static ManualLogSource logger;
        /// <summary>
        /// Starts at 500, so the first scan runs after 501 frames with a loaded player (count
        /// reaches 1001); after a scan it restarts at 0, so later scans need 1001 such frames.
        /// </summary>
        private static int count = 500;
        /// <summary>
        /// Collects the custom attributes of a Cecil type whose type full name equals T's,
        /// comparing by name because Cecil attribute types are metadata, not runtime types. With
        /// inherit true it walks base types until a base cannot be resolved or is System.Object,
        /// whose attributes are not added; with inherit false only td itself is read.
        /// </summary>
        internal static IEnumerable<CustomAttribute> GetCustomAttributes<T>(Mono.Cecil.TypeDefinition td, bool inherit) where T : Attribute
        {
            var type = typeof(T);
            List<CustomAttribute> list = new List<CustomAttribute>();
            TypeDefinition typeDefinition = td;
            while (true)
            {
                list.AddRange(typeDefinition.CustomAttributes.Where((CustomAttribute ca) => ca.AttributeType.FullName == type.FullName));
                TypeReference baseType = typeDefinition.BaseType;
                typeDefinition = ((baseType != null) ? baseType.Resolve() : null);
                if (!inherit || typeDefinition == null || typeDefinition.FullName == "System.Object")
                {
                    break;
                }
            }
            return list;
        }
        /// <summary>
        /// Downloads the list with a blocking GET and returns the whole body as text; failures from
        /// GetResponse, such as a WebException, reach the caller uncaught.
        /// </summary>
        public static string Fetch()
        {   //Create a HttpWebRequest for the cheat list
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("https://cheatlist.example/raw/cheatDetector.txt");
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip;   //Accept gzip compressed responses
            string result;
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())   //Get the response from the request
            {
                using (Stream stream = httpWebResponse.GetResponseStream())    //Get the response stream
                {
                    using (StreamReader streamReader = new StreamReader(stream))     //Create a new stream reader
                    {
                        result = streamReader.ReadToEnd();
                    }
                }
            }
            return result;
        }
        private void Awake()
        {
            // Kept in a static field so static code can log through this plugin's source.
            logger = Logger;
            // Applies every Harmony patch class in this assembly as soon as the plugin loads.
            Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), null);
            hideUI = SingletonHolder80.Td(SingletonHolder80.Instance);
            if (hideUI)
            {   //Find all .DLLs attached to the game
                dllPaths = Directory.GetFiles(Application.persistentDataPath, "*.dll", SearchOption.AllDirectories).ToList();
                // foundDLLs is overwritten on each pass, so it ends holding only the last name,
                // while clientFoundDLLs keeps them all.
                foreach (string path in dllPaths)
                {   //Keep only the file name of the .DLL and add it to the list
                    // Starts after the last occurrence of the separator text; if it is absent,
                    // LastIndexOf gives -1, start becomes 0 and the whole path is kept.
                    int start = path.LastIndexOf(SingletonHolder58.Td(686, SingletonHolder58.Instance)) + 1;
                    foundDLLs = path.Substring(start, path.Length - start);
                    clientFoundDLLs.Add(foundDLLs);
                }
            }
        }
        /// <summary>
        /// Each frame on a ready server, ensures the ZalleVan folder and its three files exist,
        /// then rereads the key and webhook lists; clients return at once.
        /// </summary>
        private void Update()
        {
            bool isServer = ZNet.m_isServer; //If the player is the server
            if (!isServer)
            {
                return;
            }
            bool serverReady;
            if (ZNet.m_instance != null)
            {
                // The server counts as ready when either check on the ZNet instance passes;
                // without an instance nothing below runs.
                serverReady = SingletonHolder49.Td(ZNet.m_instance, SingletonHolder49.Instance02) || SingletonHolder49.Td(ZNet.m_instance, SingletonHolder49.Instance03);
            }
            else
            {
                serverReady = false;
            }
            if (!serverReady)
            {
                return;
            }
            // CreateDirectory does nothing when the folder already exists, so calling it every
            // frame is harmless.
            Directory.CreateDirectory(Application.persistentDataPath + "/ZalleVan"); //Create the Weltera directory
            if (!Directory.Exists(Application.persistentDataPath + "/ZalleVan")) //If the Weltera directory doesn't exist
            {
                return;
            }
            if (!File.Exists(Application.persistentDataPath + SingletonHolder58.Td(722, SingletonHolder58.Instance) + modbypassFileName)) //If the mod bypass file does not exist
            {
                // Writes default content only when the file is missing, so an edited file is never
                // overwritten or appended to again.
                File.AppendAllText(Application.persistentDataPath + SingletonHolder58.Td(722, SingletonHolder58.Instance) + modbypassFileName, SingletonHolder58.Td(754, SingletonHolder58.Instance)); //Create the mod bypass file
            }
            if (!File.Exists(Application.persistentDataPath + "/ZalleVan" + "/KeyList.txt"))
            {
                File.AppendAllText(Application.persistentDataPath + "/ZalleVan" + "/KeyList.txt", SingletonHolder58.Td(958, SingletonHolder58.Instance));
            }
            if (!File.Exists(Application.persistentDataPath + "/ZalleVan" + "/WebhookURL.txt"))
            {
                File.AppendAllText(Application.persistentDataPath + "/ZalleVan" + "/WebhookURL.txt", SingletonHolder58.Td(3400, SingletonHolder58.Instance));
            }
            // Lowercasing every line lets later matching ignore case in the list.
            listDLL = File.ReadAllLines(Application.persistentDataPath + "/ZalleVan" + "/KeyList.txt").Select(line => line.ToLower()).ToList<string>();    //Read the file and add all of the lines to the listDLL list
            webhookLink = File.ReadAllLines(Application.persistentDataPath + "/ZalleVan" + "/WebhookURL.txt").ToList(); //Read the file and add all of the lines to the webhookLink list
        }
        private static void print(string s)
        {
            UnityEngine.Debug.Log(s);
        }
        /// <summary>
        /// Draws the cover window only while hideUI is false, either from startup or after
        /// LateUpdate flags a cheat.
        /// </summary>
        private void OnGUI()
        {
            if (!hideUI)
            {
                SingletonHolder39.Td(SingletonHolder36.Td(SingletonHolder36.Instance01), SingletonHolder39.Instance);
                // Rebuilt every call so the window follows changes of screen size.
                MacroWindow = new Rect(0f, 0f, (float)Screen.width, (float)Screen.height);
                MacroWindow = GUI.Window(432712245, MacroWindow, GUIBUILDER, "");
            }
        }
        /// <summary>
        /// Fills the whole screen with one button; clicking it unlocks the cursor and quits the
        /// application.
        /// </summary>
        private void GUIBUILDER(int windowId)
        {
            GUIStyle guistyle = new GUIStyle(GUI.skin.box);
            guistyle.fontSize = 50;
            guistyle.fontStyle = FontStyle.Bold;
            guistyle.normal.textColor = SingletonHolder36.Td(SingletonHolder36.Instance02);
            guistyle.hover.textColor = SingletonHolder36.Td(SingletonHolder36.Instance02);
            guistyle.alignment = TextAnchor.MiddleCenter;
            // After a detection from the assembly or process scans, cheatUsed may still be empty,
            // giving just "FOUND CHEAT: ".
            string text = cheatFound ? "FOUND CHEAT: " + cheatUsed : SingletonHolder58.Td(3596, SingletonHolder58.Instance);
            if (GUI.Button(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), text, guistyle))
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = false;
                Application.Quit();
            }
        }
        private void EXITCLIENT()
        {   //Exit the game
            // Quits the application when this method is invoked.
            Application.Quit();
        }
        private void MSG(string s) //Send report to the server
        {
            // Without a local player there is no name or ID, so nothing is sent.
            if (Player.m_localPlayer == null)
            {
                return;
            }
            //Get all required variables
            ZPackage zpackage = new ZPackage();
            string playerName = Player.m_localPlayer.GetPlayerName();
            long playerId = Player.m_localPlayer.GetPlayerID();
            string world = ZNet.m_world.m_name.ToString();
            // Builds "name-ZalleVan-id-ZalleVan-world" followed directly by s, with no separator
            // before s. For example, player Ann with ID 42 in world Meadows gives
            // "Ann-ZalleVan-42-ZalleVan-Meadows" + s.
            string text = string.Concat(new string[]
            {
                playerName,
                "-ZalleVan-" + playerId,
                "-ZalleVan-",
                world,
                s
            });
            zpackage.Write(text);
            // Sends the single-string package to the server peer under the RPC name from the call.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), SingletonHolder58.Td(3746, SingletonHolder58.Instance), new object[]
            {
                zpackage
            });
        }
        /// <summary>
        /// Runs the periodic scan: checks assemblies and processes, then, if a player exists and is
        /// not admin-bypassed, checks player, camera, console and chat state. Every hit sends its
        /// own report through MSG, so one scan can send several, and cheatUsed keeps the last
        /// player-related hit.
        /// </summary>
        private void LateUpdate()
        {
            bool playerLoaded = Player.m_localPlayer != null;
            if (playerLoaded)
            {
                // Counts only frames with a loaded player, although the scan below may still run
                // without one.
                count++;
            }
            bool detected = false;
            bool runScan;
            if (hideUI)
            {
                runScan = !adminbypassedUser && count > 1000;
            }
            else
            {
                runScan = false;
            }
            if (!runScan)
            {
                return;
            }
            // Reset before scanning so the next scan waits another full interval.
            count = 0;
            //Check every loaded assembly
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().ToList<Assembly>())
            {
                // The full assembly name is lowercased before the substring test, making it
                // case-insensitive.
                if (assembly.FullName.ToLower().Contains(SingletonHolder58.Td(3800, SingletonHolder58.Instance)))
                {
                    detected = true;
                    MSG(SingletonHolder58.Td(3822, SingletonHolder58.Instance) + assembly.FullName);
                }
            }
            //Check every running process
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                string processName = process.ProcessName.ToLower();
                // A process is flagged if its lowercased name contains any of the five strings.
                bool suspicious = processName.Contains(SingletonHolder58.Td(3916, SingletonHolder58.Instance))
                    || processName.Contains(SingletonHolder58.Td(3930, SingletonHolder58.Instance))
                    || processName.Contains(SingletonHolder58.Td(3946, SingletonHolder58.Instance))
                    || processName.Contains(SingletonHolder58.Td(3964, SingletonHolder58.Instance))
                    || processName.Contains(SingletonHolder58.Td(3984, SingletonHolder58.Instance));
                if (suspicious)
                {
                    MSG(SingletonHolder58.Td(3998, SingletonHolder58.Instance) + process.ProcessName);
                    detected = true;
                }
            }
            Player player = Player.m_localPlayer;
            // Player and bypass checks below need a live player; assembly and process hits still
            // count without one.
            bool checkPlayer = player != null && !adminbypassedUser;
            if (checkPlayer)
            {
                // Without the mod bypass a banned DLL is always reported; with it, only when the
                // lowercased DLL name lacks the given substring.
                if (bannedDLL)
                {
                    if (!modbypassedUser)
                    {
                        cheatUsed = dllUsed;
                        MSG(SingletonHolder58.Td(4042, SingletonHolder58.Instance) + dllUsed);
                        detected = true;
                    }
                    else if (!dllUsed.ToLower().Contains(SingletonHolder58.Td(4106, SingletonHolder58.Instance)) && modbypassedUser)
                    {
                        cheatUsed = dllUsed;
                        MSG(SingletonHolder58.Td(4126, SingletonHolder58.Instance) + dllUsed);
                        detected = true;
                    }
                }
                if (SingletonHolder49.Td(player, SingletonHolder49.Instance04))
                {
                    cheatUsed = SingletonHolder58.Td(4212, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4232, SingletonHolder58.Instance));
                    detected = true;
                }
                if (player.m_debugFly)
                {
                    cheatUsed = SingletonHolder58.Td(4264, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4274, SingletonHolder58.Instance));
                    detected = true;
                }
                if (SingletonHolder49.Td(player, SingletonHolder49.Instance05))
                {
                    cheatUsed = SingletonHolder58.Td(4298, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4328, SingletonHolder58.Instance));
                    detected = true;
                }
                // Reads the camera's free-fly flag through its static instance.
                if (GameCamera.instance.m_freeFly)
                {
                    cheatUsed = SingletonHolder58.Td(4368, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4404, SingletonHolder58.Instance));
                    detected = true;
                }
                if (player.m_ghostMode)
                {
                    cheatUsed = SingletonHolder58.Td(4448, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4472, SingletonHolder58.Instance));
                    detected = true;
                }
                // Either value must exceed 5000 to trigger; exactly 5000 passes, 5000.1 is
                // flagged.
                if (SingletonHolder11.Td(player, SingletonHolder11.Instance01) > 5000f || player.m_maxCarryWeight > 5000f)
                {
                    cheatUsed = SingletonHolder58.Td(4508, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4552, SingletonHolder58.Instance));
                    detected = true;
                }
                // Flagged above 700; the check below uses the same limit and the same report text.
                if (SingletonHolder11.Td(player, SingletonHolder11.Instance02) > 700f)
                {
                    cheatUsed = SingletonHolder58.Td(4616, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4650, SingletonHolder58.Instance));
                    detected = true;
                }
                if (SingletonHolder11.Td(player, SingletonHolder11.Instance03) > 700f)
                {
                    cheatUsed = SingletonHolder58.Td(4740, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4650, SingletonHolder58.Instance));
                    detected = true;
                }
                if (SingletonHolder49.Td(player, SingletonHolder49.Instance06))
                {
                    cheatUsed = SingletonHolder58.Td(4776, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4792, SingletonHolder58.Instance));
                    detected = true;
                }
                if (infStam)
                {
                    cheatUsed = SingletonHolder58.Td(4826, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(4864, SingletonHolder58.Instance));
                    detected = true;
                }
                if (exploreAll)
                {
                    cheatUsed = "EXPLORE ALL";
                    MSG(SingletonHolder58.Td(4960, SingletonHolder58.Instance));
                    detected = true;
                }
                // Both console checks must pass for this hit.
                if (SingletonHolder49.Td(Console.m_instance, SingletonHolder49.Instance07) && SingletonHolder49.Td(Console.m_instance, SingletonHolder49.Instance08))
                {
                    cheatUsed = SingletonHolder58.Td(5024, SingletonHolder58.Instance);
                    MSG(string.Format(SingletonHolder58.Td(5076, SingletonHolder58.Instance)));
                    detected = true;
                }
                // Tests the current console and chat input text against two strings, giving four
                // checks; any single match counts.
                bool commandTyped = SingletonHolder43.Td(Console.m_instance.m_input.text, SingletonHolder58.Td(5170, SingletonHolder58.Instance), SingletonHolder43.Instance02)
                    || SingletonHolder43.Td(Chat.m_instance.m_input.text, SingletonHolder58.Td(5170, SingletonHolder58.Instance), SingletonHolder43.Instance02)
                    || SingletonHolder43.Td(Console.m_instance.m_input.text, SingletonHolder58.Td(5186, SingletonHolder58.Instance), SingletonHolder43.Instance02)
                    || SingletonHolder43.Td(Chat.m_instance.m_input.text, SingletonHolder58.Td(5186, SingletonHolder58.Instance), SingletonHolder43.Instance02);
                if (commandTyped)
                {
                    cheatUsed = SingletonHolder58.Td(5200, SingletonHolder58.Instance);
                    MSG(SingletonHolder58.Td(5252, SingletonHolder58.Instance));
                    detected = true;
                }
            }
            // On a hit with a player present, schedules a method by name to run after 2 seconds,
            // shows the cover window and stops player control.
            bool playerCaught = (player != null) & detected;
            if (playerCaught)
            {
                base.Invoke(SingletonHolder58.Td(5374, SingletonHolder58.Instance), 2f);
                hideUI = false;
                cheatFound = true;
                player.GetComponent<PlayerController>().enabled = false;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = false;
            }
            // The same response without a player, which only assembly or process hits can cause,
            // so there is no controller to disable.
            bool caughtWithoutPlayer = (player == null) & detected;
            if (caughtWithoutPlayer)
            {
                base.Invoke(SingletonHolder58.Td(5374, SingletonHolder58.Instance), 2f);
                hideUI = false;
                cheatFound = true;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = false;
            }
        }
    }
}
