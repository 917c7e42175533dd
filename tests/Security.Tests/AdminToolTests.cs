/*
 * Checks the admin tool's on-screen overlay, its damage switch and its window by clicking controls
 * through Frame, stepping the clock and reading back what GUI recorded as drawn. The constructor
 * puts the shared static state back to a known start, since every switch and the clock outlive a
 * single test.
 */
using System.Linq;
using AdminToolEpicLoot;
using AdminToolEpicLoot.Extensions;
using UnityEngine;
using Xunit;

namespace Security.Tests
{
    public class AdminToolTests : Game
    {
        /// <summary>
        /// The texts of the five overlay toggles. Clicking them all in one frame switches every
        /// group on.
        /// </summary>
        private static readonly string[] Switches = { "Player ESP", "Monster ESP", "Pickable ESP", "Dropped ESP", "Deposit ESP" };

        public AdminToolTests()
        {
            // The switches are static, so the settings from a previous test would otherwise carry
            // over.
            AdminTool.s_showPlayerESP = AdminTool.s_showMonsterESP = AdminTool.s_showPickableESP = false;
            AdminTool.s_showDroppedESP = AdminTool.s_showDepositESP = AdminTool.s_instakillDamage = false;
            // Past any scan that an earlier test scheduled.
            Time.time += 10f;
            // The camera stands at the origin at head height, beside the local player, so Bob at z
            // 10 is labelled "(10m)".
            Camera.main = new GameObject("Main Camera").AddComponent<Camera>();
            Camera.main.transform.position = new Vector3(0f, 1.6f, 0f);
            SpawnLocalPlayer();
            // The pickable label uses this translation, while the deposit label further down keeps
            // its raw key.
            Localization.instance.m_translations["$item_raspberries"] = "Raspberries";
            Localization.instance.m_translations["$piece_deposit_copper"] = "Copper";
        }

        /// <summary>
        /// SingleOrDefault throws when a text is drawn twice, so every lookup also guards against
        /// duplicate labels.
        /// </summary>
        private static Drawn Label(string text) => GUI.drawn.SingleOrDefault(d => d.kind == "Label" && d.text == text);

        private static int Textures(string name) => GUI.drawn.Count(d => d.kind == "Texture" && d.text == name);

        [Fact]
        public void EspDrawsEachGroupSwitchedOnInItsColourAndLeavesOutWhatIsNear()
        {
            Spawn<Player>("Bob", 0f, 0f, 10f).m_playerID = 2L;
            Spawn<Character>("Greyling", 3f, 0f, 8f).m_faction = Character.Faction.ForestMonsters;
            Spawn<Character>("Deer", -3f, 0f, 12f);
            // Neck is about 1m away and is expected to be left out as near, just like the local
            // player Ann.
            Spawn<Character>("Neck", 0.5f, 1f, 1f);
            Spawn<Pickable>("$item_raspberries", 2f, 0f, 6f);
            Spawn<ItemDrop>("Wood", 1f, 0f, 4f);
            Spawn<MineRock5>("$piece_deposit_copper", -4f, 0f, 15f);

            // The first frame clicks the switches. The checks read what the second frame draws.
            Frame(Switches);
            Frame();

            Assert.Equal(Color.white, Label("Bob (10m)").color);
            Assert.Equal(Color.green, Label("Greyling (8m)").color);
            Assert.Equal(Color.white, Label("Deer (12m)").color);
            // Each box takes four textures, one per side: red for the player, green for the forest
            // monster and white for the deer.
            Assert.Equal(new[] { 4, 4, 4 }, new[] { Textures("RedTnx"), Textures("greenTnx"), Textures("WhiteTnx") });
            Assert.DoesNotContain(GUI.drawn, d => d.text.StartsWith("Neck") || d.text.StartsWith("Ann"));
            Assert.NotNull(Label("Raspberries (6m)"));
            Assert.NotNull(Label("Wood (4m)"));
            Assert.NotNull(Label("$piece_deposit_copper (15m)"));
            // The box stands on the feet, centred, as tall as the character is on screen.
            Vector3 feet = Camera.main.WorldToScreenPoint(new Vector3(0f, 0f, 10f));
            float height = Mathf.Abs(Camera.main.WorldToScreenPoint(new Vector3(0f, 2f, 10f)).y - feet.y);
            // The box is 0.65 times as wide as it is tall. Its y is flipped because GUI rows count
            // down from the top.
            Rect leftSide = new Rect(feet.x - height * 0.65f / 2f, Screen.height - feet.y - height, 1f, height);
            Assert.Contains(new Drawn("Texture", "RedTnx", leftSide, Color.white), GUI.drawn);
        }

        [Fact]
        public void SwitchingAGroupOffEmptiesItsListFromTheNextScanOn()
        {
            Spawn<Character>("Deer", -3f, 0f, 12f);
            Spawn<Pickable>("$item_raspberries", 2f, 0f, 6f);
            Frame("Monster ESP", "Pickable ESP");
            Frame();
            Assert.NotNull(Label("Raspberries (6m)"));

            // This switches pickables off. The next scan, due after the clock jump, empties their
            // list.
            Frame("Pickable ESP");
            Time.time += 10f;
            Frame();
            // Pickables are clicked back on, but their list stays empty until the following scan.
            Frame("Pickable ESP");
            Assert.Null(Label("Raspberries (6m)"));

            Time.time += 10f;
            Frame();
            Assert.NotNull(Label("Raspberries (6m)"));
        }

        [Fact]
        public void WelteraDamageHurtsOnlyWhileInstakillIsSwitchedOn()
        {
            Character deer = Spawn<Character>("Deer", -3f, 0f, 12f);
            deer.WelteraDamage(30f);
            // With instakill off, the damage is ignored and health stays at 100.
            Assert.Equal(100f, deer.m_health);

            Frame("Instakill");
            deer.WelteraDamage(30f);
            // With instakill on, the 30 is subtracted: 100 becomes 70.
            Assert.Equal(70f, deer.m_health);
        }

        [Fact]
        public void ClosedWindowComesBackWithInsert()
        {
            Frame("Close");
            Frame();
            Assert.DoesNotContain(GUI.drawn, d => d.kind == "Window" && d.text == "Admin Tool");

            Input.keysDown.Add(KeyCode.Insert);
            Frame();
            Assert.Contains(GUI.drawn, d => d.kind == "Window" && d.text == "Admin Tool");
        }
    }
}
