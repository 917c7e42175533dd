/*
 * Draws an on-screen overlay of names, distances and outline boxes for characters, pickables,
 * dropped items and mineable rocks, each category gated by a toggle on AdminTool. Update fills
 * five static buffers from scene searches, but only when Time.time has reached timer, which the
 * character scan pushes timerDelay seconds ahead. DisplayGUI reads those buffers on every GUI
 * pass, projects each entry to screen space and draws a label, and characters also get a box built
 * by Box, RectOutlined and RectFilled. Buffered entries can be up to one refresh old, so
 * DisplayGUI re-checks each one for null before use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AdminToolEpicLoot
{
    public abstract class ESP
    {
        public static void Start()
        {
        }

        public static void Update()
        {
            // The refresh gate: the scene searches below are costly, so they run only when the
            // current time has passed the stored deadline, not on every frame.
            if (Time.time >= ESP.timer)
            {
                // All five buffers are cleared before any toggle is checked, so a category whose
                // toggle is off ends up empty and DisplayGUI draws nothing stale for it.
                ESP.charbuff.Clear();
                ESP.pickablebuff.Clear();
                ESP.pickableitembuff.Clear();
                ESP.itemdropbuff.Clear();
                ESP.rockbuff.Clear();
                if (AdminTool.s_showPlayerESP || AdminTool.s_showMonsterESP)
                {
                    List<Character> allCharacters = Character.GetAllCharacters();
                    // Camera.main and the local player are both needed, for the distance test and
                    // for the self check, so the whole character scan is skipped until both exist.
                    if (allCharacters != null && Camera.main != null && Player.m_localPlayer != null)
                    {
                        foreach (Character character in allCharacters)
                        {
                            float distance = Vector3.Distance(Camera.main.transform.position, character.transform.position);
                            // Skips the local player by comparing player IDs, so the viewer never
                            // gets a box drawn on itself.
                            if (!(character.IsPlayer() && ((Player)character).GetPlayerID() == Player.m_localPlayer.GetPlayerID()))
                            {
                                // Anything within 2 units of the camera is left out. For example,
                                // an entity 1.5 away is dropped, while one 2.5 away is buffered.
                                if (distance > 2f)
                                {
                                    ESP.charbuff.Add(character);
                                }
                            }
                        }
                        // Sets the next refresh to now plus timerDelay. With timerDelay at 2, a
                        // scan at time 10.0 keeps the buffers as they are until Time.time reaches
                        // 12.0.
                        ESP.timer = Time.time + ESP.timerDelay;
                    }
                }
                if (AdminTool.s_showPickableESP)
                {
                    // FindObjectsOfType returns only active loaded objects of that type. Pickable
                    // and PickableItem are separate component types, so each needs its own search
                    // and its own buffer.
                    Pickable[] pickables = UnityEngine.Object.FindObjectsOfType<Pickable>();
                    if (pickables != null && Camera.main != null)
                    {
                        foreach (Pickable pickable in pickables)
                        {
                            float distance = Vector3.Distance(Camera.main.transform.position, pickable.transform.position);
                            if (distance > 2f)
                            {
                                ESP.pickablebuff.Add(pickable);
                            }
                        }
                    }
                    PickableItem[] pickableItems = UnityEngine.Object.FindObjectsOfType<PickableItem>();
                    if (pickableItems != null && Camera.main != null)
                    {
                        foreach (PickableItem item in pickableItems)
                        {
                            float distance = Vector3.Distance(Camera.main.transform.position, item.transform.position);
                            if (distance > 2f)
                            {
                                ESP.pickableitembuff.Add(item);
                            }
                        }
                    }
                }
                if (AdminTool.s_showDroppedESP)
                {
                    ItemDrop[] itemDrops = UnityEngine.Object.FindObjectsOfType<ItemDrop>();
                    if (itemDrops != null && Camera.main != null)
                    {
                        foreach (ItemDrop itemdrop in itemDrops)
                        {
                            float distance = Vector3.Distance(Camera.main.transform.position, itemdrop.transform.position);
                            if (distance > 2f)
                            {
                                ESP.itemdropbuff.Add(itemdrop);
                            }
                        }
                    }
                }
                if (AdminTool.s_showDepositESP)
                {
                    MineRock5[] mineRocks = UnityEngine.Object.FindObjectsOfType<MineRock5>();
                    if (mineRocks != null && Camera.main != null)
                    {
                        foreach (MineRock5 mineRock in mineRocks)
                        {
                            float distance = Vector3.Distance(Camera.main.transform.position, mineRock.transform.position);
                            if (distance > 2f)
                            {
                                ESP.rockbuff.Add(mineRock);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses GUI.Label and GUI.DrawTexture, which are immediate-mode calls that Unity accepts
        /// only during OnGUI, so this must be called from that callback. It draws only what Update
        /// last buffered and runs no scene search of its own.
        /// </summary>
        public static void DisplayGUI()
        {
            if (Camera.main != null && Player.m_localPlayer != null)
            {
                Camera camera = Camera.main;
                // A copy of the current label style is made so that changing its text colour per
                // category does not alter the shared skin.
                GUIStyle guistyle = new GUIStyle(GUI.skin.label);
                if (AdminTool.s_showPlayerESP || AdminTool.s_showMonsterESP)
                {
                    foreach (Character character in ESP.charbuff)
                    {
                        // The Unity null check also catches objects destroyed since the last
                        // refresh, which the buffer can still hold for up to one refresh interval.
                        if (character != null)
                        {
                            // WorldToScreenPoint returns pixels with the origin at the
                            // bottom-left. The GUI origin is top-left, which is why every y below
                            // is written as Screen.height minus screenPoint.y.
                            Vector3 screenPoint = camera.WorldToScreenPoint(character.transform.position);
                            // z is the depth along the camera's view. Points on or behind the
                            // camera plane are skipped.
                            if (screenPoint.z > 0f)
                            {
                                // The box height is the on-screen pixel gap between the
                                // character's base and its top point, so it shrinks with distance.
                                // Its width is then fixed at 0.65 of that height.
                                float height = Mathf.Abs(camera.WorldToScreenPoint(character.GetTopPoint()).y - screenPoint.y);
                                // The int cast truncates, so a distance of 12.9 shows as "(12m)".
                                int distance = (int)Vector3.Distance(camera.transform.position, character.transform.position);
                                // Characters split into three colour cases: players use the red
                                // texture, non-players outside the monster faction use white, and
                                // monster-faction characters use the green texture with green
                                // text. Each case also needs its own toggle to be on.
                                if (character.IsPlayer() && AdminTool.s_showPlayerESP)
                                {
                                    string label = ((Player)character).GetPlayerName() + string.Format(" ({0}m)", distance);
                                    // Box takes the feet point as the bottom centre. For example,
                                    // feet at screen (400, 300) on a 1080-pixel-high screen with a
                                    // height of 100 give a 65 by 100 box whose top-left corner is
                                    // at (367.5, 680).
                                    ESP.Box(screenPoint.x, (float)Screen.height - screenPoint.y, height * 0.65f, height, ESP.redTnx, 1f);
                                    guistyle.normal.textColor = Color.white;
                                    // The label starts 10 pixels left of the feet point and 5
                                    // pixels above it, in a 150 by 40 area, so it sits near the
                                    // bottom of the box.
                                    GUI.Label(new Rect((float)((int)screenPoint.x - 10), (float)Screen.height - screenPoint.y - 5f, 150f, 40f), label, guistyle);
                                }
                                else
                                {
                                    if (!character.IsPlayer() && !character.IsMonsterFaction() && AdminTool.s_showMonsterESP)
                                    {
                                        string label = character.GetHoverName() + string.Format(" ({0}m)", distance);
                                        ESP.Box(screenPoint.x, (float)Screen.height - screenPoint.y, height * 0.65f, height, ESP.whiteTnx, 1f);
                                        guistyle.normal.textColor = Color.white;
                                        GUI.Label(new Rect((float)((int)screenPoint.x - 10), (float)Screen.height - screenPoint.y - 5f, 150f, 40f), label, guistyle);
                                    }
                                    else
                                    {
                                        if (!character.IsPlayer() && character.IsMonsterFaction() && AdminTool.s_showMonsterESP)
                                        {
                                            string label = character.GetHoverName() + string.Format(" ({0}m)", distance);
                                            ESP.Box(screenPoint.x, (float)Screen.height - screenPoint.y, height * 0.65f, height, ESP.monsterTnx, 1f);
                                            guistyle.normal.textColor = Color.green;
                                            GUI.Label(new Rect((float)((int)screenPoint.x - 10), (float)Screen.height - screenPoint.y - 5f, 150f, 40f), label, guistyle);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Both pickable lists are drawn under one toggle, matching how Update fills them
                // together. These labels have no box.
                if (AdminTool.s_showPickableESP)
                {
                    guistyle.normal.textColor = Color.white;
                    foreach (Pickable pickable in ESP.pickablebuff)
                    {
                        if (pickable != null)
                        {
                            Vector3 screenPoint = camera.WorldToScreenPoint(pickable.transform.position);
                            if (screenPoint.z > 0f)
                            {
                                int distance = (int)Vector3.Distance(camera.transform.position, pickable.transform.position);
                                // The hover name is passed through Localization so that any
                                // translation tokens become readable text. The rock labels below
                                // use their hover name as it is.
                                string label = string.Format("{0} ({1}m)", Localization.instance.Localize(pickable.GetHoverName()), distance);
                                GUI.Label(new Rect((float)((int)screenPoint.x - 5), (float)Screen.height - screenPoint.y - 5f, 150f, 40f), label, guistyle);
                            }
                        }
                    }
                    foreach (PickableItem pickableitem in ESP.pickableitembuff)
                    {
                        if (pickableitem != null)
                        {
                            Vector3 screenPoint = camera.WorldToScreenPoint(pickableitem.transform.position);
                            if (screenPoint.z > 0f)
                            {
                                int distance = (int)Vector3.Distance(camera.transform.position, pickableitem.transform.position);
                                string label = string.Format("{0} ({1}m)", Localization.instance.Localize(pickableitem.GetHoverName()), distance);
                                GUI.Label(new Rect((float)((int)screenPoint.x - 5), (float)Screen.height - screenPoint.y - 5f, 150f, 40f), label, guistyle);
                            }
                        }
                    }
                }
                if (AdminTool.s_showDroppedESP)
                {
                    guistyle.normal.textColor = Color.white;
                    foreach (ItemDrop itemdrop in ESP.itemdropbuff)
                    {
                        if (itemdrop != null)
                        {
                            Vector3 screenPoint = camera.WorldToScreenPoint(itemdrop.transform.position);
                            if (screenPoint.z > 0f)
                            {
                                int distance = (int)Vector3.Distance(camera.transform.position, itemdrop.transform.position);
                                string label = string.Format("{0} ({1}m)", Localization.instance.Localize(itemdrop.GetHoverName()), distance);
                                GUI.Label(new Rect((float)((int)screenPoint.x - 5), (float)Screen.height - screenPoint.y - 5f, 150f, 40f), label, guistyle);
                            }
                        }
                    }
                }
                if (AdminTool.s_showDepositESP)
                {
                    guistyle.normal.textColor = Color.white;
                    foreach (MineRock5 mineRock in ESP.rockbuff)
                    {
                        if (mineRock != null)
                        {
                            Vector3 screenPoint = camera.WorldToScreenPoint(mineRock.transform.position);
                            if (screenPoint.z > 0f)
                            {
                                int distance = (int)Vector3.Distance(camera.transform.position, mineRock.transform.position);
                                string label = string.Format("{0} ({1}m)", mineRock.GetHoverName(), distance);
                                GUI.Label(new Rect((float)((int)screenPoint.x - 5), (float)Screen.height - screenPoint.y - 5f, 150f, 40f), label, guistyle);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a bottom-centre anchor into a top-left corner by moving left half the width and up
        /// the full height, and then hands off to RectOutlined.
        /// </summary>
        private static void Box(float x, float y, float width, float height, Texture2D texture, float thickness = 1f)
        {
            ESP.RectOutlined(x - width / 2f, y - height, width, height, texture, thickness);
        }

        /// <summary>
        /// Draws four strips: full-height left and right edges, plus top and bottom edges inset by
        /// thickness so that the corners are not painted twice. With width 65 and thickness 1, the
        /// top and bottom strips start 1 pixel in and are 63 pixels wide.
        /// </summary>
        private static void RectOutlined(float x, float y, float width, float height, Texture2D texture, float thickness = 1f)
        {
            ESP.RectFilled(x, y, thickness, height, texture);
            ESP.RectFilled(x + thickness, y, width - thickness * 2f, thickness, texture);
            ESP.RectFilled(x + thickness, y + height - thickness, width - thickness * 2f, thickness, texture);
            ESP.RectFilled(x + width - thickness, y, thickness, height, texture);
        }

        private static void RectFilled(float x, float y, float width, float height, Texture2D texture)
        {
            // The texture is stretched to fill the rectangle, so a single small coloured texture
            // is enough to draw any strip.
            GUI.DrawTexture(new Rect(x, y, width, height), texture);
        }

        /// <summary>
        /// The three box textures are loaded from the asset bundle when the class's static fields
        /// are initialized, and they are shared by every draw call after that.
        /// </summary>
        private static readonly Texture2D redTnx = (Texture2D)AssetBundleLoader.LoadAsset(AssetBundleLoader.espAssettb, "RedTnx");

        private static readonly Texture2D whiteTnx = (Texture2D)AssetBundleLoader.LoadAsset(AssetBundleLoader.espAssettb, "WhiteTnx");

        private static readonly Texture2D monsterTnx = (Texture2D)AssetBundleLoader.LoadAsset(AssetBundleLoader.espAssettb, "greenTnx");

        /// <summary>
        /// Each buffer holds the results of the last scan and is reused between refreshes, so only
        /// the list contents change and the lists themselves are never replaced.
        /// </summary>
        private static readonly List<Character> charbuff = new List<Character>();

        private static readonly List<Pickable> pickablebuff = new List<Pickable>();

        private static readonly List<PickableItem> pickableitembuff = new List<PickableItem>();

        private static readonly List<ItemDrop> itemdropbuff = new List<ItemDrop>();

        private static readonly List<MineRock5> rockbuff = new List<MineRock5>();

        /// <summary>
        /// This holds the Time.time value at which the next scan may run. It starts at 0, so the
        /// first call to Update scans right away.
        /// </summary>
        private static float timer = 0f;

        /// <summary>
        /// The minimum number of seconds between scene scans, added to Time.time when the character
        /// scan finishes.
        /// </summary>
        private static readonly float timerDelay = 2f;
    }
}
