// The host's prefabs, as the project's asset files would hold them: the units, the battle's
// highlights and effects, the menus and the dialogs, with blank placeholder art.
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds the prefabs from the text tables and the Make helpers. BuildAll fills the public
    /// static fields in order: units, enemies, enemy sets, then the stub, highlights and effects.
    /// It then registers a builder for each menu and dialog name with Engine.Prefab.
    /// </summary>
    public static class Prefabs
    {
        // name, shown name, health, power, distance scale, range, damage size, speed, flags
        // (F friendly fire, C damage centred on the unit, P a projectile for each unit hit).
        static readonly string[] mUnits =
        {
            "UnitSoldier,Soldier,100,25,1,3,0,3,", "UnitSniper,Sniper,80,35,1,5,0,2,",
            "UnitDoctor,Doctor,90,-25,1,2,0,3,", "UnitDemolisher,Demolisher,100,30,2,3,1,2,F",
            "UnitBrute,Brute,140,30,1,1,0,3,", "UnitGambler,Gambler,90,0,1,3,0,3,",
            "UnitAstronaut,Astronaut,100,25,1,2,0,3,", "UnitBandito,Bandito,100,20,1,3,0,3,",
            "UnitCommander,Commander,110,20,1,2,0,3,", "UnitScientist,Scientist,80,20,1,3,0,3,",
            "UnitMarine,Marine,120,25,1,2,0,3,", "UnitStarQueen,Star Queen,100,20,1,3,0,3,",
            "UnitPilot,Pilot,90,25,1,4,0,4,", "UnitRanger,Ranger,100,25,2,4,0,3,",
            "UnitGunner,Gunner,110,20,1,3,1,2,P", "UnitShotgunner,Shotgunner,110,40,2,2,0,3,",
            "UnitBallistae,Ballistae,120,40,1,5,1,1,C",
        };

        /// <summary>
        /// These rows use the same fields as mUnits. BuildAll keys each enemy by its name without
        /// "Enemy", which is the form mEnemySets uses.
        /// </summary>
        static readonly string[] mEnemies =
        {
            "EnemyGrunt,Grunt,60,20,1,1,0,3,", "EnemyRaider,Raider,70,20,1,3,0,3,",
            "EnemyGunner,Gunner,80,25,1,4,0,2,P", "EnemyBomber,Bomber,70,25,2,3,1,2,",
            "EnemyBrute,Brute,150,30,1,1,0,2,", "EnemyPunkLeader,Punk Leader,120,25,1,2,0,3,",
            "EnemyCultLeader,Cult Leader,120,25,1,3,0,3,", "EnemyHulk,Hulk,200,35,1,1,0,2,",
        };

        // Enemy sets by index: common, uncommon, rare and unique enemies.
        static readonly string[] mEnemySets =
        {
            "Grunt/Raider/Gunner/Brute", "Grunt Raider/Gunner/Bomber/Brute",
            "Raider/Gunner Bomber/Brute/PunkLeader", "Raider Gunner/Bomber/Brute/CultLeader",
            "Gunner/Bomber Brute/Hulk/PunkLeader", "Gunner Bomber/Brute/Hulk/CultLeader",
            "Bomber Brute/Hulk/Hulk/PunkLeader", "Brute/Hulk/Hulk/CultLeader",
        };

        /// <summary>
        /// Ordered as mUnits, so each unit's unitId equals its index here.
        /// </summary>
        public static Unit[] units;
        /// <summary>
        /// Keyed by the enemy's name without "Enemy", such as "PunkLeader" for EnemyPunkLeader.
        /// </summary>
        public static Dictionary<string, Unit> enemies;
        /// <summary>
        /// One set per entry of mEnemySets, in the same order.
        /// </summary>
        public static EnemySet[] enemySets;
        public static Unit unitStub;
        public static GameObject moveHighlight;
        public static GameObject attackHighlight;
        public static GameObject numberPopup;
        public static GameObject[] deathAnimations;
        public static GameObject healthBar;

        /// <summary>
        /// Builds every prefab and registers the menus and dialogs by name.
        /// </summary>
        public static void Build()
        {
            // BuildAll is passed with no name. It fills the static fields, registers the named
            // builders, and returns null rather than an object.
            Engine.Prefab(null, BuildAll);
        }

        static GameObject BuildAll()
        {
            units = new Unit[mUnits.Length];
            for (int i = 0; i < mUnits.Length; i++)
            {
                units[i] = MakeUnit(mUnits[i], i);
            }
            enemies = new Dictionary<string, Unit>();
            foreach (string line in mEnemies)
            {
                // Every enemy gets unitId 0; only squad units are numbered.
                Unit enemy = MakeUnit(line, 0);
                enemies[enemy.name.Replace("Enemy", string.Empty)] = enemy;
            }
            // This has to come after the enemies loop, since Enemies looks names up in that
            // dictionary.
            enemySets = new EnemySet[mEnemySets.Length];
            for (int i = 0; i < mEnemySets.Length; i++)
            {
                // Each set string splits into four tiers by '/', and names within a tier are
                // separated by spaces. "Grunt Raider/Gunner/Bomber/Brute" gives common Grunt and
                // Raider, uncommon Gunner, rare Bomber and unique Brute.
                string[] parts = mEnemySets[i].Split('/');
                enemySets[i] = new EnemySet();
                enemySets[i].commonEnemies = Enemies(parts[0]);
                enemySets[i].uncommonEnemies = Enemies(parts[1]);
                enemySets[i].rareEnemies = Enemies(parts[2]);
                enemySets[i].uniqueEnemies = Enemies(parts[3]);
            }

            // The stub carries its sprite on a child, like the real units.
            GameObject stub = Sprited("UnitStub", true);
            unitStub = stub.AddComponent<Unit>();

            // The highlights carry their sprite on the object itself rather than on a child.
            moveHighlight = Sprited("MoveHighlight", false);
            attackHighlight = Sprited("AttackHighlight", false);
            healthBar = new GameObject("HealthBar");
            healthBar.AddComponent<UISprite>().width = 48;
            numberPopup = new GameObject("NumberPopup");
            Make.Label(numberPopup, "Number", "0");
            // The popup grows and reports "OnTweenAnimationFinished" after 0.8 s. Each of the two
            // death animations, Death1 and Death2, reports "OnAnimationFinished" after 0.5 s.
            Vanish(numberPopup, 0.8f, "OnTweenAnimationFinished");
            deathAnimations = new GameObject[2];
            for (int i = 0; i < deathAnimations.Length; i++)
            {
                deathAnimations[i] = Sprited("Death" + (i + 1), false);
                Vanish(deathAnimations[i], 0.5f, "OnAnimationFinished");
            }

            Engine.Prefab("LevelCompleteMenu", LevelCompleteMenu);
            Engine.Prefab("LevelFailureMenu", LevelFailureMenu);
            Engine.Prefab("SquadSelectionMenu", SquadSelectionMenu);
            // The two plain dialogs share Dialog and differ only in their buttons: a yes/no dialog
            // gets ok and cancel, an error dialog ok alone.
            Engine.Prefab("YesNoDialog", () => Dialog("YesNoDialog", "button_ok", "button_cancel"));
            Engine.Prefab("ErrorDialog", () => Dialog("ErrorDialog", "button_ok"));
            Engine.Prefab("UnitUnlockedDialog", UnitUnlockedDialog);
            Engine.Prefab("SkirmishDialog", SkirmishDialog);
            return null;
        }

        /// <summary>
        /// The string has to be one table row with nine comma-separated fields.
        /// "UnitDemolisher,Demolisher,100,30,2,3,1,2,F" gives health 100, power 30, distance scale
        /// 2, range 3, damage size 1, speed 2 and friendly fire.
        /// </summary>
        static Unit MakeUnit(string line, int unitId)
        {
            // A row ending in a comma still yields an empty ninth field, so f[8] is "" and every
            // flag test below is false.
            string[] f = line.Split(',');
            GameObject go = Sprited(f[0], true);

            Unit unit = go.AddComponent<Unit>();
            unit.unitId = unitId;
            unit.friendlyName = f[1];
            // The Demolisher row reads "Demolisher: range 3, speed 2.".
            unit.description = f[1] + ": range " + f[5] + ", speed " + f[7] + ".";
            // Health starts full.
            unit.maxHealth = unit.health = int.Parse(f[2]);
            unit.speed = int.Parse(f[7]);

            AttackInfo attack = go.AddComponent<AttackInfo>();
            attack.power = int.Parse(f[3]);
            attack.powerDistanceScale = int.Parse(f[4]);
            attack.maxRange = int.Parse(f[5]);
            attack.damageSize = int.Parse(f[6]);
            attack.friendlyFire = f[8].Contains("F");
            attack.damageCenteredOnUnit = f[8].Contains("C");

            AttackEffectData effect = go.AddComponent<AttackEffectData>();
            effect.projectileForEachUnitHit = f[8].Contains("P");
            effect.projectileSprite = new Sprite("Projectile");

            UnitEffectData sounds = go.AddComponent<UnitEffectData>();
            // Range 1 gives punch (Brute), any damage area gives explosion (Demolisher), and
            // anything else gives laser (Soldier). All three names are among the host's sound clip
            // names.
            sounds.attackSound = attack.maxRange == 1 ? "punch" : (attack.damageSize > 0 ? "explosion" : "laser");
            sounds.dieSound = "die";
            sounds.moveSound = "step";

            return unit;
        }

        /// <summary>
        /// Builds one tier's units. A name missing from the enemies dictionary throws
        /// KeyNotFoundException from its indexer, and a repeated name in one tier adds the same
        /// Unit twice.
        /// </summary>
        static Unit[] Enemies(string names)
        {
            List<Unit> found = new List<Unit>();
            foreach (string name in names.Split(' '))
            {
                found.Add(enemies[name]);
            }
            return found.ToArray();
        }

        // An object with a placeholder sprite, on a first child as units carry it.
        static GameObject Sprited(string name, bool onChild)
        {
            // The sprite takes the object's name. When it sits on the child "Sprite",
            // SquadSelectionMenu reads it back as the unit's first child.
            GameObject go = new GameObject(name);
            (onChild ? Make.Child(go, "Sprite") : go).AddComponent<SpriteRenderer>().sprite = new Sprite(name);
            return go;
        }

        // A short grow that ends the effect through its SimpleVFX, as the animation would.
        static void Vanish(GameObject go, float seconds, string message)
        {
            go.AddComponent<SimpleVFX>();
            TweenScale grow = go.AddComponent<TweenScale>();
            grow.to = new Vector3(1.5f, 1.5f, 1);
            grow.duration = seconds;
            // The tween reports to the object itself, where the SimpleVFX was added.
            grow.eventReceiver = go;
            grow.callWhenFinished = message;
        }

        // A disabled tween that the menus play as a little jump.
        static UI2DSprite Jumper(GameObject parent, string name)
        {
            UI2DSprite sprite = Make.Add<UI2DSprite>(parent, name);
            TweenPosition jump = sprite.gameObject.AddComponent<TweenPosition>();
            // The jump goes 20 units up in 0.2 s. The tween is left disabled, so it does nothing
            // until something enables it.
            jump.to = new Vector3(0, 20, 0);
            jump.duration = 0.2f;
            jump.enabled = false;
            return sprite;
        }

        /// <summary>
        /// The menu's fields point straight at the children made here, so the menu reaches its
        /// parts without looking them up.
        /// </summary>
        static GameObject LevelCompleteMenu()
        {
            GameObject root = new GameObject("LevelCompleteMenu");
            LevelCompleteMenu menu = root.AddComponent<LevelCompleteMenu>();
            menu.headerContainer = Make.Add<UIPanel>(root, "Header");
            menu.headerBackground = Make.Add<UISprite>(menu.headerContainer.gameObject, "HeaderBackground");
            menu.headerLabel = Make.Label(menu.headerContainer.gameObject, "HeaderLabel", "Victory!");
            menu.backgroundContainer = Make.Add<UIPanel>(root, "Background");
            menu.gemContainer = Make.Add<UIPanel>(root, "Gems");
            GameObject[] gems = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                // Gem1 to Gem3 each get the placeholder gem sprite and a disabled TweenScale.
                gems[i] = Make.Add<UI2DSprite>(menu.gemContainer.gameObject, "Gem" + (i + 1)).gameObject;
                gems[i].GetComponent<UI2DSprite>().sprite2D = new Sprite("Gem");
                gems[i].AddComponent<TweenScale>().enabled = false;
            }
            menu.gem1 = gems[0];
            menu.gem2 = gems[1];
            menu.gem3 = gems[2];
            menu.hardGem = new Sprite("HardGem");

            menu.basicLayout = Make.Add<UIPanel>(root, "BasicLayout");
            menu.leftSprite = Jumper(menu.basicLayout.gameObject, "LeftSprite");
            menu.rightSprite = Jumper(menu.basicLayout.gameObject, "RightSprite");
            menu.unitUnlockedLayout = Make.Add<UIPanel>(root, "UnitUnlockedLayout");
            // The unlock layout starts hidden, while the basic layout stays active.
            menu.unitUnlockedLayout.gameObject.SetActive(false);
            menu.unlockedUnitNameLabel = Make.Label(menu.unitUnlockedLayout.gameObject, "UnlockedName", "");
            menu.unlockedUnitDescLabel = Make.Label(menu.unitUnlockedLayout.gameObject, "UnlockedDescription", "");
            menu.unlockedUnitSprite = Jumper(menu.unitUnlockedLayout.gameObject, "UnlockedSprite");

            menu.basicButtonContainer = Make.Add<UIPanel>(root, "Buttons");
            // The label goes under a NextLevelButton child, and the menu keeps only the label.
            menu.nextLevelLabel = Make.Label(Make.Child(menu.basicButtonContainer.gameObject, "NextLevelButton"), "NextLevelLabel", "Next Level");
            menu.replayButton = Make.Child(menu.basicButtonContainer.gameObject, "ReplayButton");
            Make.Child(menu.basicButtonContainer.gameObject, "LobbyButton");
            menu.addToSquadButton = Make.Child(menu.basicButtonContainer.gameObject, "SquadButton");

            menu.shareContainer = Make.Add<UIPanel>(root, "Share");
            GameObject share = menu.shareContainer.gameObject;
            menu.shareSpecialContainer = Make.Child(share, "ShareSpecial");
            menu.shareSocialContainer = Make.Child(share, "ShareSocial");
            menu.shareSocialAndroidContainer = Make.Child(share, "ShareSocialAndroid");
            menu.shareSocialAndroidNoEveryplayContainer = Make.Child(share, "ShareSocialAndroidNoEveryplay");
            // ShareAnchor sits 400 units below the root.
            menu.shareAnchor = Make.Child(root, "ShareAnchor");
            menu.shareAnchor.transform.localPosition = new Vector3(0, -400, 0);
            // units is indexed by the Unit.types value, so that enum value has to equal the
            // Ballistae row's position in mUnits.
            menu.unitToUnlockOnShare = units[(int)Unit.types.Ballistae];
            return root;
        }

        /// <summary>
        /// Builds the same layout as the victory menu, plus a ShareSkip container with its label.
        /// </summary>
        static GameObject LevelFailureMenu()
        {
            GameObject root = new GameObject("LevelFailureMenu");
            LevelFailureMenu menu = root.AddComponent<LevelFailureMenu>();
            menu.headerContainer = Make.Add<UIPanel>(root, "Header");
            menu.headerBackground = Make.Add<UISprite>(menu.headerContainer.gameObject, "HeaderBackground");
            menu.headerLabel = Make.Label(menu.headerContainer.gameObject, "HeaderLabel", "Defeat");
            menu.backgroundContainer = Make.Add<UIPanel>(root, "Background");
            menu.basicLayout = Make.Add<UIPanel>(root, "BasicLayout");
            Jumper(menu.basicLayout.gameObject, "LeftSprite");
            Jumper(menu.basicLayout.gameObject, "RightSprite");

            menu.basicButtonContainer = Make.Add<UIPanel>(root, "Buttons");
            menu.replayButton = Make.Child(menu.basicButtonContainer.gameObject, "ReplayButton");
            Make.Label(menu.replayButton, "Label", "Replay");
            Make.Child(menu.basicButtonContainer.gameObject, "LobbyButton");
            Make.Child(menu.basicButtonContainer.gameObject, "SquadButton");

            menu.shareContainer = Make.Add<UIPanel>(root, "Share");
            GameObject share = menu.shareContainer.gameObject;
            menu.shareSpecialContainer = Make.Child(share, "ShareSpecial");
            menu.shareSocialContainer = Make.Child(share, "ShareSocial");
            menu.shareSocialAndroidContainer = Make.Child(share, "ShareSocialAndroid");
            menu.shareSocialAndroidNoEveryplayContainer = Make.Child(share, "ShareSocialAndroidNoEveryplay");
            menu.shareSkipContainer = Make.Child(share, "ShareSkip");
            menu.skipLevelLabel = Make.Label(menu.shareSkipContainer, "SkipLabel", "Watch an ad to skip");
            menu.shareAnchor = Make.Child(root, "ShareAnchor");
            menu.shareAnchor.transform.localPosition = new Vector3(0, -400, 0);
            menu.unitToUnlockOnShare = units[(int)Unit.types.Ballistae];
            return root;
        }

        static GameObject SquadSelectionMenu()
        {
            GameObject root = new GameObject("SquadSelectionMenu");
            SquadSelectionMenu menu = root.AddComponent<SquadSelectionMenu>();
            menu.unitStatsPopup = StatsPopup(root);
            menu.lockedUnitSprite = new Sprite("Locked");
            menu.highlightPrefab = new GameObject("Highlight");
            menu.highlightPrefab.AddComponent<UISprite>();

            GameObject panel = Make.Child(root, "Panel");
            menu.activeUnitGrid = Make.Add<UIGrid>(panel, "ActiveGrid");
            // Five member slots, MemberSlot1 to MemberSlot5, each with an 80 by 80 collider.
            for (int i = 1; i <= 5; i++)
            {
                GameObject slot = Make.Child(menu.activeUnitGrid.gameObject, "MemberSlot" + i);
                slot.AddComponent<BoxCollider>().size = new Vector3(80, 80, 0);
                slot.AddComponent<SquadActiveMemberCell>();
            }
            menu.availableUnitGrid = Make.Add<UIGrid>(panel, "AvailableGrid");
            // The 17 unit rows at 6 per line fill rows of 6, 6 and 5 cells.
            menu.availableUnitGrid.maxPerLine = 6;
            foreach (Unit unit in units)
            {
                // Cells are named "Cell" plus the unit's name, such as "CellUnitSoldier". The
                // sprite is copied from the unit's first child, where Sprited put it. Show reports
                // the cell as locked when its collider is disabled.
                GameObject cell = Make.Child(menu.availableUnitGrid.gameObject, "Cell" + unit.name);
                cell.AddComponent<UI2DSprite>().sprite2D = unit.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
                cell.AddComponent<BoxCollider>().size = new Vector3(80, 80, 0);
                cell.AddComponent<UIDragDropItem>();
                // The cell holds the unit's GameObject, whose name Show prints.
                cell.AddComponent<SquadSelectionCell>().unit = unit.gameObject;
            }
            menu.backButton = Make.Child(root, "BackButton");
            menu.closeButton = Make.Child(root, "CloseButton");
            return root;
        }

        /// <summary>
        /// Six labels, each starting with empty text.
        /// </summary>
        public static UnitStatsPopup StatsPopup(GameObject parent)
        {
            UnitStatsPopup popup = Make.Add<UnitStatsPopup>(parent, "StatsPopup");
            GameObject go = popup.gameObject;
            popup.nameLabel = Make.Label(go, "Name", "");
            popup.descriptionLabel = Make.Label(go, "Description", "");
            popup.healthLabel = Make.Label(go, "Health", "");
            popup.powerLabel = Make.Label(go, "Power", "");
            popup.rangeLabel = Make.Label(go, "Range", "");
            popup.speedLabel = Make.Label(go, "Speed", "");
            return popup;
        }

        /// <summary>
        /// Every dialog gets a ModalDialog with an empty Text label and one UIButton child per
        /// button name. GameHost.Send checks those buttons' enabled flag, and Show lists them by
        /// their button_ prefix.
        /// </summary>
        static GameObject Dialog(string name, params string[] buttons)
        {
            GameObject root = new GameObject(name);
            root.AddComponent<ModalDialog>().textLabel = Make.Label(root, "Text", "");
            foreach (string button in buttons)
            {
                Make.Child(root, button).AddComponent<UIButton>();
            }
            return root;
        }

        static GameObject UnitUnlockedDialog()
        {
            // Starts from a plain dialog with one ok button and adds the unit's name, description
            // and sprite.
            GameObject root = Dialog("UnitUnlockedDialog", "button_ok");
            root.GetComponent<ModalDialog>().text = "New unit unlocked!";
            UnitUnlockedDialog dialog = root.AddComponent<UnitUnlockedDialog>();
            dialog.nameLabel = Make.Label(root, "UnitName", "");
            dialog.descriptionLabel = Make.Label(root, "UnitDescription", "");
            dialog.unitSprite = Make.Add<UI2DSprite>(root, "UnitSprite");
            return root;
        }

        static GameObject SkirmishDialog()
        {
            GameObject root = Dialog("SkirmishDialog", "button_ok", "button_cancel");
            root.GetComponent<ModalDialog>().text = "Choose the difficulty";
            GameObject buttons = Make.Child(root, "DifficultyButtons");
            // Six difficulty gems, Gem1 to Gem6, each with a 60 by 60 collider.
            for (int i = 1; i <= 6; i++)
            {
                GameObject gem = Make.Child(buttons, "Gem" + i);
                gem.AddComponent<UI2DSprite>().sprite2D = new Sprite("Gem");
                gem.AddComponent<BoxCollider>().size = new Vector3(60, 60, 0);
                gem.AddComponent<SkirmishDifficultyGem>();
            }
            Make.Label(root, "LabelDifficulty", "");
            root.AddComponent<SkirmishDialog>();
            return root;
        }
    }

    /// <summary>
    /// Small helpers for building objects.
    /// </summary>
    public static class Make
    {
        /// <summary>
        /// The new object is parented through transform.parent.
        /// </summary>
        public static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>
        /// Makes a named child, adds T to it and returns the component; the child object is reached
        /// through its gameObject.
        /// </summary>
        public static T Add<T>(GameObject parent, string name) where T : Component, new()
        {
            return Child(parent, name).AddComponent<T>();
        }

        public static UILabel Label(GameObject parent, string name, string text)
        {
            UILabel label = Add<UILabel>(parent, name);
            label.text = text;
            return label;
        }
    }
}
