// The host: plays the engine's part for the game. It makes the Game object, registers the prefabs,
// builds the scenes, loads "Lobby", and runs the commands tap, drag, send, wait and show.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Example
{
    public static class GameHost
    {
        const string mUsage = "commands: tap X Y | drag X1 Y1 X2 Y2 | send OBJECT METHOD [ARG] | wait SECONDS | show";

        // A drag moves the mouse over this many frames.
        const int mDragFrames = 5;

        static readonly string[] mClips =
        {
            "NeoWestern", "Enter the Maze", "Dama-May", "selection", "win", "lose",
            "laser", "punch", "explosion", "die", "step"
        };

        /// <summary>
        /// Starts the game afresh and shows the lobby.
        /// </summary>
        public static void Boot()
        {
            Engine.Reset();
            Engine.sceneBuilder = Scenes.Build;
            Prefabs.Build();
            Engine.Build(MakeGame);
            Application.LoadLevel("Lobby");
            Engine.Frame();
            Engine.Frame();
        }

        static void MakeGame()
        {
            GameObject game = new GameObject("Game");
            game.AddComponent<Game>();
            game.AddComponent<GameData>().units = Prefabs.units;
            SoundManager sound = game.AddComponent<SoundManager>();
            sound.audioClips = new AudioClip[mClips.Length];
            for (int i = 0; i < mClips.Length; i++)
            {
                sound.audioClips[i] = new AudioClip(mClips[i]);
            }
            game.AddComponent<AudioSource>();
            game.AddComponent<AudioSource>();
            game.AddComponent<MenuStack>();
            game.AddComponent<DialogQueue>();
            game.AddComponent<DialogCreator>();
            game.AddComponent<SceneTransitioner>();
            game.AddComponent<ScreenDimmer>();
            UniversalPrefabLinker linker = game.AddComponent<UniversalPrefabLinker>();
            linker.shadowSprite = new Sprite("Shadow");
            linker.moveHighlightPrefab = Prefabs.moveHighlight;
            linker.attackHighlightPrefab = Prefabs.attackHighlight;
            linker.numberPopupPrefab = Prefabs.numberPopup;
            linker.deathAnimationPrefabs = Prefabs.deathAnimations;
            game.AddComponent<FacebookService>();
            game.AddComponent<TwitterInterface>();
            game.AddComponent<EveryplayHelper>();
            game.AddComponent<AdHelper>();
            game.AddComponent<EMStandardFlurryEventSender>();
            game.AddComponent<EMIAPInterface>();
        }

        /// <summary>
        /// Runs one command: tap X Y, drag X1 Y1 X2 Y2, send OBJECT METHOD [ARG], wait SECONDS or show.
        /// </summary>
        public static void Run(string line)
        {
            // Blank lines and lines starting with # return at once, with no echo and no usage
            // text, so a script can carry comments.
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }
            Console.WriteLine("> " + line);
            // The line splits into at most four parts, and the fourth keeps the rest of the line.
            // Drag therefore gets "X2 Y2" in parts[3] and splits it again, and send's ARG may
            // contain spaces: "send Menu Say hello there" passes the argument "hello there".
            string[] parts = line.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // A missing argument throws IndexOutOfRangeException and a non-numeric one throws
                // FormatException. Both are caught below and print the usage; any other exception
                // passes to the caller.
                switch (parts[0])
                {
                    case "tap":
                        Tap(int.Parse(parts[1]), int.Parse(parts[2]));
                        break;
                    case "drag":
                        string[] to = parts[3].Split(' ');
                        Drag(int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(to[0]), int.Parse(to[1]));
                        break;
                    case "send":
                        Send(parts[1], parts[2], parts.Length > 3 ? parts[3] : null);
                        break;
                    case "wait":
                        // The seconds are parsed with the invariant culture, so "0.5" reads the
                        // same whatever the machine's locale.
                        Engine.RunFor(float.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "show":
                        Console.Write(Show());
                        break;
                    default:
                        Console.WriteLine(mUsage);
                        break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine(mUsage);
            }
        }

        /// <summary>
        /// Presses and releases the mouse over the battle's tile X, Y.
        /// </summary>
        public static void Tap(int x, int y)
        {
            // Press returns false, after printing why, when there is no battle, and then no
            // release is sent either.
            if (Press(x, y))
            {
                // The finger stays on the tile while the camera moves under it.
                Release(Camera.main.WorldToScreenPoint(TilePosition(x, y)));
            }
        }

        /// <summary>
        /// Presses the mouse over the battle's tile X1, Y1, moves it over a few frames to where tile
        /// X2, Y2 was on the screen, and releases it there.
        /// </summary>
        public static void Drag(int x1, int y1, int x2, int y2)
        {
            if (Press(x1, y1))
            {
                // start is the pressed tile's screen position, as Press set it. move is measured
                // after Press's frame, from where both tiles sit on the screen at that moment.
                Vector3 start = Input.mousePosition;
                Vector3 move = Camera.main.WorldToScreenPoint(TilePosition(x2, y2)) - Camera.main.WorldToScreenPoint(TilePosition(x1, y1));
                for (int i = 1; i <= mDragFrames; i++)
                {
                    // Each step goes a further fifth of the way. With mDragFrames 5 and a move of
                    // 100 pixels, the mouse sits 20, 40, 60, 80 and 100 pixels from start, and
                    // each step is followed by OnMouseDrag and one frame.
                    Input.mousePosition = start + move * ((float)i / mDragFrames);
                    BattleManager.instance.SendMessage("OnMouseDrag");
                    Engine.Frame();
                }
                // The release point is not recomputed, so it stays where tile X2, Y2 was on the
                // screen when the drag began, even if the camera has moved since.
                Release(start + move);
            }
        }

        /// <summary>
        /// This is the shared first half of Tap and Drag. It returns false without touching the
        /// mouse when there is no battle. Otherwise it runs one frame after OnMouseDown, so the
        /// battle handles the press before any drag or release.
        /// </summary>
        static bool Press(int x, int y)
        {
            if (BattleManager.instance == null)
            {
                Console.WriteLine("there is no battle to tap");
                return false;
            }
            // The position is set first, so Input.mousePosition already points at the tile when
            // OnMouseDown is sent.
            Input.mousePosition = Camera.main.WorldToScreenPoint(TilePosition(x, y));
            BattleManager.instance.SendMessage("OnMouseDown");
            Engine.Frame();
            return true;
        }

        /// <summary>
        /// This expects BattleManager.instance to exist; Tap and Drag call it only after Press has
        /// returned true.
        /// </summary>
        static void Release(Vector3 screenPosition)
        {
            Input.mousePosition = screenPosition;
            BattleManager.instance.SendMessage("OnMouseUp");
            Engine.Frame();
        }

        /// <summary>
        /// The result is the world position of a tile, the tile numbers times TileHelper.tileSize
        /// on the z 0 plane. Tile and Map turn positions back into tile numbers by dividing and
        /// rounding.
        /// </summary>
        static Vector3 TilePosition(int x, int y)
        {
            return new Vector3(x * TileHelper.tileSize, y * TileHelper.tileSize, 0);
        }

        /// <summary>
        /// Does what a tap on the object's button or collider does: calls the method on it. A
        /// disabled collider or button takes no taps.
        /// </summary>
        public static void Send(string name, string method, string argument)
        {
            // GameObject.Find sees active objects only. The second lookup finds instantiated
            // copies by their "(Clone)" suffix, so "LevelCompleteMenu" also finds
            // "LevelCompleteMenu(Clone)".
            GameObject target = GameObject.Find(name);
            if (target == null)
            {
                target = GameObject.Find(name + "(Clone)");
            }
            if (target == null)
            {
                Console.WriteLine("no active object named " + name);
                return;
            }
            BoxCollider box = target.GetComponent<BoxCollider>();
            UIButton button = target.GetComponent<UIButton>();
            // A target with neither component counts as enabled. A target with either one disabled
            // refuses the call, as it would refuse a real tap.
            if ((box != null && !box.enabled) || (button != null && !button.enabled))
            {
                Console.WriteLine(name + " is not enabled");
                return;
            }
            // Engine.Send reports false when the target has no such method. A frame runs only
            // after a call that went through.
            if (!Engine.Send(target, method, argument))
            {
                Console.WriteLine(name + " has no " + method);
                return;
            }
            Engine.Frame();
        }

        /// <summary>
        /// Describes the scene: the battle's units, and what the screen shows.
        /// </summary>
        public static string Show()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("scene " + Application.loadedLevelName);
            BattleManager battle = BattleManager.instance;
            if (battle != null)
            {
                // currentTurn 0 reads as player and 1 as computer; any other value reads as over.
                string turn = battle.currentTurn == 0 ? "player" : (battle.currentTurn == 1 ? "computer" : "over");
                text.AppendLine("turn " + turn + ", action points left " + battle.maxActionPoints +
                                ", camera at " + Tile(Camera.main.transform.position));
                // One line per unit, such as "  UnitSoldier (3,2) health 80/100 points 2
                // selected", with the position rounded to tiles by Tile.
                foreach (Unit unit in battle.sceneQueryHelper.Units())
                {
                    text.AppendLine("  " + unit.name + " " + Tile(unit.transform.position) + " health " + unit.health + "/" +
                                    unit.maxHealth + " points " + unit.actionPoints + (unit == battle.selectedUnit ? " selected" : ""));
                }
                Map(battle.sceneQueryHelper, text);
                int move = 0;
                int attack = 0;
                Transform highlights = battle.sceneQueryHelper.battleUIContainer;
                // Every child of the battle UI container is counted: names starting with "Move" as
                // move highlights, and all others as attack highlights.
                for (int i = 0; i < highlights.childCount; i++)
                {
                    if (highlights.GetChild(i).name.StartsWith("Move"))
                    {
                        move++;
                    }
                    else
                    {
                        attack++;
                    }
                }
                text.AppendLine("  highlights: " + move + " move, " + attack + " attack");
                // Only the Starfield children that are active themselves are counted.
                Transform starfield = battle.transform.FindChild("Starfield");
                int stars = 0;
                for (int i = 0; i < starfield.childCount; i++)
                {
                    stars += starfield.GetChild(i).gameObject.activeSelf ? 1 : 0;
                }
                text.AppendLine("  starfield: " + stars + " active sprites");
            }
            // Each UI root's direct children go to Describe, which recurses into the active ones.
            foreach (UIRoot root in UIRoot.list)
            {
                for (int i = 0; i < root.transform.childCount; i++)
                {
                    Describe(root.transform.GetChild(i), text);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The battle's tiles, a line a row from the top down, each starting with its y: # a wall or
        /// obstacle, . empty ground, U a squad unit, E an enemy, a blank where there is no ground.
        /// The columns start at x 0, so that the nth is tile x n.
        /// </summary>
        static void Map(SceneQueryHelper query, StringBuilder text)
        {
            // minX starts at 0, so the first column is x 0 unless some tile lies left of it. The
            // other bounds start at the opposite extremes, so with no ground or wall tiles maxY
            // stays below minY and no rows are written.
            int minX = 0, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            foreach (Transform container in new Transform[] { query.groundContainer, query.wallContainer })
            {
                for (int i = 0; i < container.childCount; i++)
                {
                    Vector3 position = container.GetChild(i).position;
                    // Positions go back to tile numbers by dividing by the tile size and rounding,
                    // the reverse of TilePosition.
                    int x = Mathf.RoundToInt(position.x / TileHelper.tileSize);
                    int y = Mathf.RoundToInt(position.y / TileHelper.tileSize);
                    minX = Mathf.Min(minX, x);
                    maxX = Mathf.Max(maxX, x);
                    minY = Mathf.Min(minY, y);
                    maxY = Mathf.Max(maxY, y);
                }
            }
            for (int y = maxY; y >= minY; y--)
            {
                // Each row begins with its y, right-aligned in two characters: y 3 gives "   3 ".
                StringBuilder row = new StringBuilder("  " + y.ToString().PadLeft(2) + " ");
                for (int x = minX; x <= maxX; x++)
                {
                    Vector3 position = TilePosition(x, y);
                    bool ground = query.EntityAtPosition(position, query.groundContainer) != null;
                    Unit unit = query.UnitAtPosition(position);
                    // The order decides overlaps. An obstacle on a ground or wall tile shows as #
                    // even if a unit stands there. Otherwise a unit shows U when its SideCode is 1
                    // and E for any other value. Then bare ground shows . and no ground shows a
                    // blank.
                    if (query.NonUnitObstacleAtPosition(position) && (ground || query.EntityAtPosition(position, query.wallContainer) != null))
                    {
                        row.Append('#');
                    }
                    else if (unit != null)
                    {
                        row.Append(unit.SideCode() == 1 ? 'U' : 'E');
                    }
                    else
                    {
                        row.Append(ground ? '.' : ' ');
                    }
                }
                // Trailing blanks are trimmed, so a row ends at its last tile.
                text.AppendLine(row.ToString().TrimEnd());
            }
        }

        /// <summary>
        /// Walks the UI tree depth first and writes a line for each item it recognises. An inactive
        /// object hides its whole subtree. Level and squad cells stop the walk at themselves.
        /// </summary>
        static void Describe(Transform item, StringBuilder text)
        {
            GameObject go = item.gameObject;
            if (!go.activeSelf)
            {
                return;
            }
            LevelSelectCell cell = go.GetComponent<LevelSelectCell>();
            if (cell != null)
            {
                // A level cell reads as playable when its BoxCollider is enabled, as in "  cell 4
                // playable gems 2". The code expects every such cell to carry a BoxCollider.
                text.AppendLine("  cell " + cell.level + (go.GetComponent<BoxCollider>().enabled ? " playable" : " locked") + Gems(cell));
                return;
            }
            SquadSelectionCell squadCell = go.GetComponent<SquadSelectionCell>();
            if (squadCell != null)
            {
                bool locked = !go.GetComponent<BoxCollider>().enabled;
                // Prints the parent and cell names with the unit's name, as in "
                // AvailableGrid/CellUnitSoldier: UnitSoldier". " (locked)" is added when the
                // cell's collider is disabled.
                text.AppendLine("  " + item.parent.name + "/" + go.name + ": " + squadCell.unit.name + (locked ? " (locked)" : ""));
                return;
            }
            // Menus and dialogs get a bracketed header line, such as "[LevelCompleteMenu(Clone)]".
            // Unlike cells, the walk then goes on into their children.
            if (go.GetComponent<LevelCompleteMenu>() != null ||
                go.GetComponent<LevelFailureMenu>() != null || go.GetComponent<SquadSelectionMenu>() != null || go.GetComponent<ModalDialog>() != null)
            {
                text.AppendLine("[" + go.name + "]");
            }
            UILabel label = go.GetComponent<UILabel>();
            if (label != null && label.text.Length > 0)
            {
                text.AppendLine("  " + go.name + ": " + label.text);
            }
            // Objects named with the button_ prefix, such as the dialogs' button_ok and
            // button_cancel, are listed so that a script knows what it can send to.
            if (go.name.StartsWith("button_"))
            {
                text.AppendLine("  button " + go.name);
            }
            if (go.name == "TutorialArrow")
            {
                // The arrow sits in UI space. Its position goes to the screen through the UI
                // camera, then back into world space through the main camera, and is then rounded
                // to a tile.
                Vector3 screen = UICamera.mainCamera.WorldToScreenPoint(item.position);
                text.AppendLine("  tutorial arrow at " + Tile(Camera.main.ScreenToWorldPoint(screen)));
            }
            for (int i = 0; i < item.childCount; i++)
            {
                Describe(item.GetChild(i), text);
            }
        }

        /// <summary>
        /// Picks one suffix for a level cell. The first active icon wins, in the order skirmish,
        /// gauntlet, hard mode, then the gem containers.
        /// </summary>
        static string Gems(LevelSelectCell cell)
        {
            if (cell.skirmishIcon.activeSelf)
            {
                return " (skirmish)";
            }
            if (cell.rogueIcon.activeSelf)
            {
                return " (gauntlet)";
            }
            if (cell.hardIcon.activeSelf)
            {
                // Hard mode reads as on only when the icon's alpha is exactly 1.
                return " (hard mode " + (cell.hardIcon.GetComponent<UI2DSprite>().alpha == 1 ? "on)" : "off)");
            }
            // The first active container decides the count, its index plus one, so an active
            // gem2Container gives " gems 2". Its children whose sprite is the cell's hardSprite
            // are counted as hard gems. With no container active, the suffix is empty.
            GameObject[] containers = { cell.gem1Container, cell.gem2Container, cell.gem3Container };
            for (int i = 0; i < containers.Length; i++)
            {
                if (containers[i].activeSelf)
                {
                    int hard = 0;
                    for (int j = 0; j < containers[i].transform.childCount; j++)
                    {
                        hard += containers[i].transform.GetChild(j).GetComponent<UI2DSprite>().sprite2D == cell.hardSprite ? 1 : 0;
                    }
                    return " gems " + (i + 1) + (hard > 0 ? " (" + hard + " hard)" : "");
                }
            }
            return "";
        }

        /// <summary>
        /// Rounds a world position to tile numbers: for a tile size s, x 2.4s and y -0.6s give
        /// "(2,-1)".
        /// </summary>
        static string Tile(Vector3 position)
        {
            return "(" + Mathf.RoundToInt(position.x / TileHelper.tileSize) + "," + Mathf.RoundToInt(position.y / TileHelper.tileSize) + ")";
        }
    }
}
