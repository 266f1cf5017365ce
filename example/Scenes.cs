// The host's scenes, as the project's scene files would hold them: "Lobby", any "BattleN" (one
// small map for every campaign level) and "Skirmish" (a map that RandomBattleGenerator builds).
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Creates every object of a scene in code: the lobby's level grid, or for a battle the cameras
    /// and UI, a root holding the BattleManager, then map tiles and units under named containers.
    /// </summary>
    public static class Scenes
    {
        // The campaign map, top row y = 8. Digits are the squad's preview slots, G a grunt (the
        // leader), R a raider, N a gunner, B a brute far off (not on level 1), # a wall, o an
        // obstacle, T the level-1 tutorial's tile.
        static readonly string[] mBattleMap =
        {
            "..................",
            ".2..G..#..........",
            "..4....#.N........",
            "..................",
            ".51.T....o......B.",
            "........R...#.....",
            ".3..........#.....",
            "..................",
            "..................",
        };

        /// <summary>
        /// Maps a map letter to its key in Prefabs.enemies; the same value names the spawned copy,
        /// so 'N' gives a copy of the "Gunner" prefab called "EnemyGunner".
        /// </summary>
        static readonly Dictionary<char, string> mEnemies = new Dictionary<char, string>
        {
            { 'G', "Grunt" }, { 'R', "Raider" }, { 'N', "Gunner" }, { 'B', "Brute" }
        };

        /// <summary>
        /// Builds the scene of that name.
        /// </summary>
        public static void Build(string name)
        {
            // A name that matches none of these branches builds nothing but is still logged as
            // loaded.
            if (name == "Lobby")
            {
                Lobby();
            }
            else if (name == "Skirmish")
            {
                Skirmish();
            }
            else if (name.StartsWith("Battle"))
            {
                // The text after "Battle" must be an integer: "Battle3" gives level 3, while
                // "Battle" alone or "BattleX" makes int.Parse throw before anything is built or
                // logged.
                Battle(int.Parse(name.Substring("Battle".Length)));
            }
            Debug.Log("[scene] " + name + " loaded");
        }

        static void Lobby()
        {
            GameObject root = UIRootObject("LobbyUI");
            LobbyUI lobby = root.AddComponent<LobbyUI>();
            lobby.hardModeLabel = Make.Label(root, "HardModeLabel", "Hard Mode").gameObject;
            GameObject grid = Make.Child(root, "Grid");
            // One HardGem sprite is shared by all thirty cells.
            Sprite hardGem = new Sprite("HardGem");
            // Cell numbers run from 1 to 30 and become both the object name ("Cell7") and the
            // label text ("7").
            for (int i = 1; i <= 30; i++)
            {
                GameObject go = Make.Child(grid, "Cell" + i);
                // The collider, button and scale components are added disabled, and the gem rows
                // and icons below are hidden, so a new cell starts with only its number label
                // active.
                go.AddComponent<BoxCollider>().enabled = false;
                go.AddComponent<UIButton>().enabled = false;
                go.AddComponent<UIButtonScale>().enabled = false;
                LevelSelectCell cell = go.AddComponent<LevelSelectCell>();
                cell.hardSprite = hardGem;
                cell.levelLabel = Make.Label(go, "Label", i.ToString());
                cell.gem1Container = Gems(go, 1);
                cell.gem2Container = Gems(go, 2);
                cell.gem3Container = Gems(go, 3);
                cell.skirmishIcon = Icon(go, "SkirmishIcon");
                cell.rogueIcon = Icon(go, "RogueIcon");
                cell.hardIcon = Icon(go, "HardIcon");
            }
        }

        /// <summary>
        /// Makes a hidden child "GemsN" holding N gem sprites, so Gems(go, 3) gives "Gems3" with
        /// three "Gem" children; every cell gets all three rows as separate containers.
        /// </summary>
        static GameObject Gems(GameObject cell, int count)
        {
            GameObject container = Make.Child(cell, "Gems" + count);
            for (int i = 0; i < count; i++)
            {
                Make.Add<UI2DSprite>(container, "Gem").sprite2D = new Sprite("Gem");
            }
            container.SetActive(false);
            return container;
        }

        /// <summary>
        /// Adds a hidden sprite object of that name to the cell, with no sprite assigned.
        /// </summary>
        static GameObject Icon(GameObject cell, string name)
        {
            GameObject icon = Make.Add<UI2DSprite>(cell, name).gameObject;
            icon.SetActive(false);
            return icon;
        }

        // The UI comes first in each battle scene: BattleManager finds LevelUI when it wakes.
        static void Battle(int level)
        {
            Cameras();
            GameObject root = new GameObject("Battle");
            BattleManager battle = root.AddComponent<BattleManager>();
            // Level 1 is won by beating every enemy, later levels by beating the leader.
            if (level > 1)
            {
                battle.winCondition = BattleManager.BattleWinCondition.KillLeader;
            }
            if (level <= 11)
            {
                // Levels 1 to 11 each unlock one unit, from units[5] for level 1 to units[15] for
                // level 11; from level 12 on, unlockedUnit keeps its default.
                battle.unlockedUnit = Prefabs.units[4 + level];
            }
            BoxCollider box = root.AddComponent<BoxCollider>();
            // The centre is written in fixed steps of 32, giving (544, 256), while the size
            // follows TileHelper.tileSize: the 18 by 9 tile map plus 640 across and 320 up.
            box.center = new Vector3(17 * 32, 8 * 32, 0);
            box.size = new Vector3(18 * TileHelper.tileSize + 640, 9 * TileHelper.tileSize + 320, 0);

            Dictionary<string, Transform> containers = BattleContainers(root);
            Sprite floor = new Sprite("Floor");
            Sprite wall = new Sprite("Wall");
            List<GameObject> enemies = new List<GameObject>();
            // Indexed by digit minus '1', so '1' fills slots[0] and '5' fills slots[4]; the map
            // holds each digit once, and the loops below use all five slots.
            GameObject[] slots = new GameObject[5];
            for (int row = 0; row < mBattleMap.Length; row++)
            {
                // Rows are read top down but y counts up, so row 0 lands at y = 8 and row 8 at y =
                // 0.
                int y = mBattleMap.Length - 1 - row;
                for (int x = 0; x < mBattleMap[row].Length; x++)
                {
                    char c = mBattleMap[row][x];
                    Vector3 position = new Vector3(x * TileHelper.tileSize, y * TileHelper.tileSize, 0);
                    // A wall gets no floor tile beneath it and nothing else on its square.
                    if (c == '#')
                    {
                        Tile(containers["Walls"], "Wall", wall, position);
                        continue;
                    }
                    // Every other character, including dots, crates, slots and enemies, stands on
                    // a floor tile; a 'T' on later levels and a 'B' on level 1 match no branch
                    // below and stay plain floor.
                    GameObject ground = Tile(containers["Ground"], "Floor", floor, position);
                    if (c == 'T' && level == 1)
                    {
                        ground.tag = "Tutorial4";
                    }
                    else if (c == 'o')
                    {
                        Tile(containers["Obstacles"], "Crate", new Sprite("Crate"), position);
                    }
                    else if (c >= '1' && c <= '5')
                    {
                        slots[c - '1'] = PreviewSlot("Unit" + c, position);
                    }
                    else if (mEnemies.ContainsKey(c) && (c != 'B' || level > 1))
                    {
                        GameObject enemy = (GameObject)Object.Instantiate(Prefabs.enemies[mEnemies[c]].gameObject);
                        enemy.name = "Enemy" + mEnemies[c];
                        enemy.transform.position = position;
                        if (c == 'G')
                        {
                            // On level 1 the grunt carries Tutorial2 instead of "Leader", since
                            // that level is not won by KillLeader.
                            enemy.tag = level == 1 ? "Tutorial2" : "Leader";
                        }
                        enemies.Add(enemy);
                    }
                }
            }
            // Slots and enemies are created at the scene root and moved under Units only once the
            // map is done; setting transform.parent keeps the world positions set above.
            foreach (GameObject unit in slots)
            {
                unit.transform.parent = containers["Units"];
            }
            foreach (GameObject enemy in enemies)
            {
                enemy.transform.parent = containers["Units"];
            }
            if (level == 1)
            {
                // Slot 0 is the '1' on the map's fifth row and slot 1 is the '2' on its second;
                // together with the 'T' tile and the grunt, they carry the tags Tutorial1 to
                // Tutorial4.
                slots[0].tag = "Tutorial1";
                slots[1].tag = "Tutorial3";
            }
        }

        static GameObject Tile(Transform container, string name, Sprite sprite, Vector3 position)
        {
            GameObject tile = Make.Child(container.gameObject, name);
            tile.AddComponent<SpriteRenderer>().sprite = sprite;
            tile.transform.position = position;
            return tile;
        }

        /// <summary>
        /// Makes a root-level "UnitN" object with a Unit component and a "Sprite" child that shows
        /// the Preview sprite; Battle gives it a parent afterwards.
        /// </summary>
        static GameObject PreviewSlot(string name, Vector3 position)
        {
            GameObject slot = new GameObject(name);
            Make.Child(slot, "Sprite").AddComponent<SpriteRenderer>().sprite = new Sprite("Preview");
            slot.AddComponent<Unit>();
            slot.transform.position = position;
            return slot;
        }

        /// <summary>
        /// No map is laid out here. The generator gets three 44-tile sets, the unit stub, the enemy
        /// sets and the single room set "RoomSet1" from Resources, and, as in Battle, the UI is
        /// built before the BattleManager.
        /// </summary>
        static void Skirmish()
        {
            Cameras();
            GameObject root = new GameObject("Battle");
            RandomBattleGenerator generator = root.AddComponent<RandomBattleGenerator>();
            generator.tiles = Tileset("Rock");
            generator.tiles2 = Tileset("Ice");
            generator.tiles3 = Tileset("Lava");
            generator.basicUnitStub = Prefabs.unitStub;
            generator.enemySets = Prefabs.enemySets;
            generator.roomSets = new TextAsset[] { (TextAsset)Resources.Load("RoomSet1") };

            BattleManager battle = root.AddComponent<BattleManager>();
            // The five units a skirmish can unlock are entries 6, 9, 12, 14 and 15 of
            // Prefabs.units.
            battle.rogueUnlockableUnits = new Unit[]
            {
                Prefabs.units[6], Prefabs.units[9], Prefabs.units[12], Prefabs.units[14], Prefabs.units[15]
            };
            // Only the containers and the starfield are needed here, so the returned dictionary is
            // dropped.
            BattleContainers(root);
        }

        // A sheet of 44 placeholder tiles, as many as the generator indexes.
        static Sprite[] Tileset(string name)
        {
            Sprite[] sheet = new Sprite[44];
            for (int i = 0; i < sheet.Length; i++)
            {
                // For the "Rock" set the names run from "Rock0" to "Rock43".
                sheet[i] = new Sprite(name + i);
            }
            return sheet;
        }

        static Dictionary<string, Transform> BattleContainers(GameObject root)
        {
            Dictionary<string, Transform> containers = new Dictionary<string, Transform>();
            // Battle looks up "Units", "Walls", "Obstacles" and "Ground" in the returned
            // dictionary; "BattleUI" and "Decorations" are created as well.
            foreach (string name in new string[] { "Units", "Walls", "Obstacles", "Ground", "BattleUI", "Decorations" })
            {
                containers[name] = Make.Child(root, name).transform;
            }
            // Every battle scene, campaign or skirmish, gets a Starfield with two star images and
            // one debris image.
            Starfield starfield = Make.Add<Starfield>(root, "Starfield");
            starfield.starImages = new Sprite[] { new Sprite("Star1"), new Sprite("Star2") };
            starfield.debrisImages = new Sprite[] { new Sprite("Debris") };
            return containers;
        }

        static void Cameras()
        {
            GameObject levelCamera = new GameObject("LevelCamera");
            // This tag makes it the camera that Camera.main returns, the one DragHelper measures
            // and moves.
            levelCamera.tag = "MainCamera";
            levelCamera.AddComponent<Camera>();
            levelCamera.transform.position = new Vector3(0, 0, -10);

            GameObject uiCamera = new GameObject("UICamera");
            uiCamera.layer = LayerMask.NameToLayer("UI");
            // Screen.height / 2 is integer division, so both a 768- and a 769-pixel screen give
            // 384, which is about one world unit per screen pixel.
            uiCamera.AddComponent<Camera>().orthographicSize = Screen.height / 2;
            uiCamera.AddComponent<UICamera>();
            uiCamera.transform.position = new Vector3(0, 0, -10);

            GameObject root = UIRootObject("LevelUI");
            LevelUI ui = root.AddComponent<LevelUI>();
            // The turn switch, chat, tutorial label, arrow and stats popup are all built hidden
            // with empty text; the health bar is only a prefab reference, not an object in the
            // scene.
            ui.turnSwitchContainer = Make.Child(root, "TurnSwitch");
            ui.turnSwitchLabel = Make.Label(ui.turnSwitchContainer, "TurnLabel", "");
            ui.turnSwitchContainer.SetActive(false);
            ui.chatContainer = Make.Child(root, "Chat");
            ui.chatLabel = Make.Label(ui.chatContainer, "ChatLabel", "");
            ui.chatContainer.SetActive(false);
            ui.tutorialLabel = Make.Label(root, "TutorialLabel", "");
            ui.tutorialLabel.gameObject.SetActive(false);
            ui.tutorialArrow = Make.Add<UISprite>(root, "TutorialArrow").gameObject;
            ui.tutorialArrow.SetActive(false);
            ui.unitStatsPopup = Prefabs.StatsPopup(root);
            ui.unitStatsPopup.gameObject.SetActive(false);
            ui.healthBarPrefab = Prefabs.healthBar;
        }

        /// <summary>
        /// Each scene built here gets one UI root from this method; DialogCreator parents its
        /// dialogs to the root at UIRoot.list[0].
        /// </summary>
        static GameObject UIRootObject(string name)
        {
            GameObject root = new GameObject(name);
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<UIRoot>();
            return root;
        }
    }
}
