/*
 * A BepInEx plug-in that keeps six on/off switches in static fields, set from a small window, and
 * drives ESP each frame. Awake loads the asset bundle, Update reopens the window on Insert and
 * then runs ESP.Update, and OnGUI draws the window before ESP's own drawing.
 */
using BepInEx;
using RapidGUI;
using UnityEngine;

namespace AdminToolEpicLoot
{
    /// <summary>
    /// The admin tool: its window holds the switches that ESP reads, and Insert shows the window again
    /// after it is closed.
    /// </summary>
    [BepInPlugin("AdminToolEpicLoot", "AdminToolEpicLoot", "1.0.0")]
    public class AdminTool : BaseUnityPlugin, IDoGUIWindow
    {
        /// <summary>
        /// Static, so they can be read without the plug-in instance; each starts false and changes
        /// only through the toggles.
        /// </summary>
        public static bool s_showPlayerESP;
        public static bool s_showMonsterESP;
        public static bool s_showPickableESP;
        public static bool s_showDroppedESP;
        public static bool s_showDepositESP;
        public static bool s_instakillDamage;
        private bool showWindow = true;
        private Rect windowRect = new Rect(20f, 20f, 200f, 200f);

        private void Awake()
        {
            // ESP loads its textures from the bundle the first time it is touched.
            AssetBundleLoader.LoadBundles();
        }

        private void Update()
        {
            // GetKeyDown is true only on the frame the key goes down.
            if (Input.GetKeyDown(KeyCode.Insert))
            {
                showWindow = true;
            }
            ESP.Update();
        }

        private void OnGUI()
        {
            if (showWindow)
            {
                // The returned rect is stored so that the next frame draws from it.
                windowRect = GUI.Window(1024, windowRect, id => DoGUIWindow(), "Admin Tool");
            }
            // Outside the check, so ESP still draws while the window is closed.
            ESP.DisplayGUI();
        }

        public void DoGUIWindow()
        {
            // Each toggle writes back its value; rows sit 25 apart, from y 20 to 170, inside the
            // 200-high window.
            s_showPlayerESP = GUI.Toggle(new Rect(10f, 20f, 180f, 20f), s_showPlayerESP, "Player ESP");
            s_showMonsterESP = GUI.Toggle(new Rect(10f, 45f, 180f, 20f), s_showMonsterESP, "Monster ESP");
            s_showPickableESP = GUI.Toggle(new Rect(10f, 70f, 180f, 20f), s_showPickableESP, "Pickable ESP");
            s_showDroppedESP = GUI.Toggle(new Rect(10f, 95f, 180f, 20f), s_showDroppedESP, "Dropped ESP");
            s_showDepositESP = GUI.Toggle(new Rect(10f, 120f, 180f, 20f), s_showDepositESP, "Deposit ESP");
            s_instakillDamage = GUI.Toggle(new Rect(10f, 145f, 180f, 20f), s_instakillDamage, "Instakill");
            if (GUI.Button(new Rect(10f, 170f, 180f, 20f), "Close"))
            {
                // This only hides the window, and the switches keep their values.
                CloseWindow();
            }
        }

        public void CloseWindow()
        {
            showWindow = false;
        }
    }
}
