/*
 * Tests the procedural battle generator both through play, by starting skirmishes and gauntlet
 * floors, and directly, by calling RandomMapGenerator methods on arrays built in the test. Seeded
 * System.Random instances make the direct map tests repeatable, and room layouts come from the
 * RoomSet1 text resource. MapOf flattens the scene's containers into one string so two generated
 * battles can be compared. Some scene tests read private generator methods through World.Call.
 */
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;
using Generator = RandomBattleGenerator.RandomMapGenerator;

public class RandomBattleTests
{
    /// <summary>
    /// Loads the room definitions text from Resources every time it is read.
    /// </summary>
    static string RoomSet
    {
        get { return ((TextAsset)Resources.Load("RoomSet1")).text; }
    }

    /// <summary>
    /// Exposes TestRoom through a method that supplies the room's first exit and both map
    /// dimensions from GetLength(0) and GetLength(1).
    /// </summary>
    class Probe : Generator
    {
        public bool Fits(int[,] map, RandomBattleGenerator.Room room, int x, int y, bool start)
        {
            return TestRoom(map, new RandomBattleGenerator.IntVector2(x, y), room, room.Exits[0], map.GetLength(0), map.GetLength(1), start);
        }
    }

    /// <summary>
    /// The string records the container name and world position of every child of Ground, Walls,
    /// Obstacles and Units in child order, so equal strings mean the same layout.
    /// </summary>
    static string MapOf(string scene)
    {
        List<string> tiles = new List<string>();
        foreach (string container in new[] { "Ground", "Walls", "Obstacles", "Units" })
        {
            Transform parent = GameObject.Find(container).transform;
            for (int i = 0; i < parent.childCount; i++)
            {
                tiles.Add(container + parent.GetChild(i).position);
            }
        }
        return string.Join(";", tiles);
    }

    [Fact]
    public void ASkirmishFromTheLobbyIsAPlayableGeneratedBattle()
    {
        World.Start(true);
        GameHost.Run("send Cell27 OnPressed");
        GameHost.Run("send Gem1 OnClick");
        GameHost.Run("send SkirmishDialog OnButtonPressed button_ok");
        GameHost.Run("wait 3");
        BattleManager battle = BattleManager.instance;
        Assert.Equal("Skirmish", Application.loadedLevelName);
        // The skirmish contains 5 player units and at least one enemy. No unit stands on a
        // non-unit obstacle, and all units lie within the first 12 tiles on each axis, the map
        // size that difficulty 1 gives below.
        Assert.Equal(5, battle.sceneQueryHelper.NumUnitsWithPrefix("Unit"));
        Assert.True(battle.sceneQueryHelper.NumUnitsWithPrefix("Enemy") > 0);
        foreach (Unit unit in battle.sceneQueryHelper.Units())
        {
            Assert.False(battle.sceneQueryHelper.NonUnitObstacleAtPosition(unit.transform.position));
            Assert.True(unit.transform.position.x < 12 * TileHelper.tileSize && unit.transform.position.y < 12 * TileHelper.tileSize);
        }
        Assert.Equal(0, battle.currentTurn);
        Unit first = battle.sceneQueryHelper.UnitsWithPrefix("Unit")[0];
        // The first player unit's world position is divided by tileSize to get its tile, which is
        // then tapped to check that the unit can be selected.
        GameHost.Tap((int)(first.transform.position.x / TileHelper.tileSize), (int)(first.transform.position.y / TileHelper.tileSize));
        Assert.Equal(first, battle.selectedUnit);
        World.NoErrors();
    }

    [Fact]
    public void TheSameSeedRebuildsTheSameMapAndANewSkirmishANewOne()
    {
        World.Start();
        // Starting battle 31 after 27 rebuilds the identical layout, while starting 27 again
        // yields a different one.
        World.Battle(27);
        string first = MapOf("Skirmish");
        World.Battle(31);
        Assert.Equal(first, MapOf("Skirmish"));
        World.Battle(27);
        Assert.NotEqual(first, MapOf("Skirmish"));
    }

    [Fact]
    public void AWonGauntletFloorLeadsOnWithTheSurvivorsHealth()
    {
        World.Start();
        // The first survivor is set to 50 health, the second is removed, and squad index 2 gets a
        // +5 attack modifier. Deactivating every enemy and switching turns then wins the floor.
        BattleManager battle = World.Battle(28);
        List<Unit> squad = battle.sceneQueryHelper.UnitsWithPrefix("Unit");
        squad[0].health = 50;
        squad[1].gameObject.SetActive(false);
        Game.instance.rogueAttackModifiers[squad[2].squadIndex] = 5;
        int hurt = squad[0].squadIndex;
        foreach (Unit enemy in battle.sceneQueryHelper.UnitsWithPrefix("Enemy"))
        {
            enemy.gameObject.SetActive(false);
        }
        battle.ForceSwitchTurnsEarly();
        Engine.RunFor(2);
        // The win unlocks unit 6. On floor 2 only four units remain, the hurt unit keeps 50
        // health, and squad index 2 has its base power plus 5.
        Assert.True(World.data.IsUnitUnlocked(6));
        GameHost.Run("send LevelCompleteMenu OnNextLevelPressed");
        Engine.RunFor(3);

        Assert.Equal(2, Game.instance.rogueFloor);
        List<Unit> next = BattleManager.instance.sceneQueryHelper.UnitsWithPrefix("Unit");
        Assert.Equal(4, next.Count);
        Unit carried = next.Find(u => u.squadIndex == hurt);
        Assert.Equal(50, carried.health);
        Assert.Equal(World.data.UnitAtSquadPosition(2).attackInfo.power + 5, next.Find(u => u.squadIndex == 2).attackInfo.power);
        World.NoErrors();
    }

    [Fact]
    public void MapsComeFromTheSeedAndAlwaysHoldAnEnemySpot()
    {
        // Two generators given Random(3) and the same room set return equal arrays.
        int[,] a = new Generator().GenerateDungeon(16, 16, new System.Random(3), RoomSet);
        int[,] b = new Generator().GenerateDungeon(16, 16, new System.Random(3), RoomSet);
        Assert.Equal(a, b);

        // A room set holding only a Start room gives null, because the map must hold an enemy
        // spot.
        string startOnly = "room Start 7 5 0\n1112111\n1434341\n2333332\n1343431\n1112111\n";
        Assert.Null(new Generator().GenerateDungeon(12, 12, new System.Random(3), startOnly));
    }

    [Fact]
    public void WallsAreClassifiedByTheirNeighbours()
    {
        Generator generator = new Generator();
        int[,] map = new int[5, 5];
        map[1, 1] = 1;
        // A lone wall is TILETYPE_S. Adding neighbours at [0,1] and [2,1] gives FF, and adding
        // [1,0] and [1,2] as well gives C.
        Assert.Equal(Generator.TILETYPE_S, generator.ClassifyWall(map, 1, 1, 5, 5));
        map[0, 1] = 1;
        map[2, 1] = 1;
        Assert.Equal(Generator.TILETYPE_FF, generator.ClassifyWall(map, 1, 1, 5, 5));
        map[1, 0] = 1;
        map[1, 2] = 1;
        Assert.Equal(Generator.TILETYPE_C, generator.ClassifyWall(map, 1, 1, 5, 5));

        // Walls at [2,2], [3,2] and [2,1] make the centre a UR_EXT corner. A value of 3 at [1,2]
        // turns it into UR_INT, so non-wall neighbour values also affect the result.
        int[,] corner = new int[5, 5];
        corner[2, 2] = 1;
        corner[3, 2] = 1;
        corner[2, 1] = 1;
        Assert.Equal(Generator.TILETYPE_UR_EXT, generator.ClassifyWall(corner, 2, 2, 5, 5));
        corner[1, 2] = 3;
        Assert.Equal(Generator.TILETYPE_UR_INT, generator.ClassifyWall(corner, 2, 2, 5, 5));
    }

    [Fact]
    public void RoomsArePlacedOnlyInsideTheMapAndOverEmptyGround()
    {
        Probe probe = new Probe();
        RandomBattleGenerator.RoomSet rooms = probe.ReadRoomSet(RoomSet);
        RandomBattleGenerator.Room den = rooms.GetRoom("Den");
        int[,] map = new int[12, 12];
        // On an empty 12 by 12 map the Den fits at (6,0) but not at (1,0). The Start room fits at
        // (6,0) only when the start flag is true.
        Assert.True(probe.Fits(map, den, 6, 0, false));
        Assert.False(probe.Fits(map, den, 1, 0, false));
        Assert.False(probe.Fits(map, rooms.GetRoom("Start"), 6, 0, false));
        Assert.True(probe.Fits(map, rooms.GetRoom("Start"), 6, 0, true));
        // A non-zero 3 at [6,2], inside the Den's area at (6,0), stops it fitting there.
        map[6, 2] = 3;
        Assert.False(probe.Fits(map, den, 6, 0, false));
    }

    [Fact]
    public void DifficultySetsSizeDensityAndEnemies()
    {
        World.Start();
        World.Battle(28);
        RandomBattleGenerator generator = BattleManager.instance.GetComponent<RandomBattleGenerator>();
        // Map size is 12, 16 and 22 for difficulties 1, 3 and 6, and enemy density is 60 at 1 and
        // 90 at 6. Difficulty 1 takes enemySets[0], while difficulty 6 with Random(1) gives set 6
        // or 7.
        Assert.Equal(12, World.Call<int>(generator, "MapSizeBasedOnDifficulty", 1));
        Assert.Equal(16, World.Call<int>(generator, "MapSizeBasedOnDifficulty", 3));
        Assert.Equal(22, World.Call<int>(generator, "MapSizeBasedOnDifficulty", 6));
        Assert.Equal(60, World.Call<int>(generator, "EnemyDensityBasedOnDifficulty", 1));
        Assert.Equal(90, World.Call<int>(generator, "EnemyDensityBasedOnDifficulty", 6));
        Assert.Same(Prefabs.enemySets[0], World.Call<EnemySet>(generator, "EnemySetBasedOnDifficulty", 1, new System.Random(1)));
        EnemySet hardest = World.Call<EnemySet>(generator, "EnemySetBasedOnDifficulty", 6, new System.Random(1));
        Assert.Contains(System.Array.IndexOf(Prefabs.enemySets, hardest), new[] { 6, 7 });

        // On the gauntlet, rogueFloor 4 gives difficulty 3. With rogueFloor 0, the saved
        // skirmish_difficulty of 5 is returned instead.
        Game.instance.rogueFloor = 4;
        Assert.Equal(3, World.Call<int>(generator, "Difficulty"));
        Game.instance.rogueFloor = 0;
        PlayerPrefs.SetInt("skirmish_difficulty", 5);
        Assert.Equal(5, World.Call<int>(generator, "Difficulty"));
    }
}
