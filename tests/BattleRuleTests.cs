/*
 * xUnit tests of battle rules read straight from the game's classes: reach from Pathfinder, attack
 * lines from AttackEvaluator, damage, speed and range from BattleManager's modifier methods, and
 * area hits from AttackEffect. Others cover kill bonuses, healing at turn start, turn handover and
 * camera dragging. Each test starts from World.Start() and World.Battle, places extra units by
 * tile with World.Spawn, and checks positions in tiles scaled by TileHelper.tileSize.
 */
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

public class BattleRuleTests
{
    /// <summary>
    /// Tile (3,4) becomes (3*tileSize, 4*tileSize, 0).
    /// </summary>
    static Vector3 Tile(int x, int y)
    {
        return new Vector3(x * TileHelper.tileSize, y * TileHelper.tileSize, 0);
    }

    /// <summary>
    /// True when any node's x and y equal the tile's world position exactly.
    /// </summary>
    static bool Has(List<Pathfinder.PathfinderNode> nodes, int x, int y)
    {
        return nodes.Exists(n => n.position.x == x * TileHelper.tileSize && n.position.y == y * TileHelper.tileSize);
    }

    /// <summary>
    /// A marine sits at (8,6) with a pilot beside it at (8,5). With a reach of 1, only (8,7) is
    /// open. With a reach of 3, (8,4) is reached past the pilot while (8,5) itself is not, and
    /// (10,5) is in while (7,6), (9,4) and (10,6) are out.
    /// </summary>
    [Fact]
    public void ReachableTilesAvoidWallsObstaclesAndEnemiesAndPassOwnUnits()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        World.Spawn(Prefabs.units[10], 8, 6, "UnitMarine");
        World.Spawn(Prefabs.units[12], 8, 5, "UnitPilot");

        List<Pathfinder.PathfinderNode> one = new Pathfinder().FindAllMoveableSpaces(Tile(8, 6), battle, 1, 1);
        Assert.True(Has(one, 8, 7));
        Assert.Single(one);

        List<Pathfinder.PathfinderNode> three = new Pathfinder().FindAllMoveableSpaces(Tile(8, 6), battle, 3, 1);
        Assert.True(Has(three, 8, 4));
        Assert.False(Has(three, 8, 5));
        Assert.False(Has(three, 7, 6));
        Assert.False(Has(three, 9, 4));
        Assert.False(Has(three, 10, 6));
        Assert.True(Has(three, 10, 5));
    }

    /// <summary>
    /// A sniper at (5,4) counts 14 attackable tiles into a 50-slot buffer. Its line west takes
    /// (2,4), where the soldier stands, but not (1,4) beyond it; (10,4) and the diagonal (6,5) are
    /// out.
    /// </summary>
    [Fact]
    public void AttackLinesEndBeforeObstaclesAndAfterTheFirstUnit()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        Unit sniper = World.Spawn(Prefabs.units[1], 5, 4, "UnitSniper");
        AttackEvaluator eval = new AttackEvaluator();

        Assert.Equal(14, eval.AttackablePositions(sniper.attackInfo, Tile(5, 4), battle, new Vector3[50], true));
        Assert.True(eval.CanAttackPosition(sniper.attackInfo, Tile(5, 4), Tile(2, 4), battle, true));
        Assert.False(eval.CanAttackPosition(sniper.attackInfo, Tile(5, 4), Tile(1, 4), battle, true));
        Assert.False(eval.CanAttackPosition(sniper.attackInfo, Tile(5, 4), Tile(10, 4), battle, true));
        Assert.False(eval.CanAttackPosition(sniper.attackInfo, Tile(5, 4), Tile(6, 5), battle, true));
    }

    /// <summary>
    /// The demolisher at (2,6) deals 15 to the soldier two tiles away but only 10 to the grunt
    /// farther off, and the doctor's -25 heals. The commander and scientist together raise the
    /// soldier's hit from 25 to 35 and cut the grunt's from 20 to 10. Over 200 tries, the gambler
    /// rolls only 0 or 60.
    /// </summary>
    [Fact]
    public void DamageFallsOffWithDistanceAndFollowsTheSquadModifiers()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        Unit soldier = World.UnitAt(2, 4);
        Unit demolisher = World.UnitAt(2, 6);
        Unit grunt = World.UnitAt(4, 7);
        Unit doctor = World.UnitAt(1, 2);

        Assert.Equal(25, battle.ModifiedAttackDamageForUnit(soldier, grunt));
        Assert.Equal(15, battle.ModifiedAttackDamageForUnit(demolisher, World.UnitAt(2, 4)));
        Assert.Equal(10, battle.ModifiedAttackDamageForUnit(demolisher, grunt));
        Assert.Equal(-25, battle.ModifiedAttackDamageForUnit(doctor, soldier));
        Assert.Equal(20, battle.ModifiedAttackDamageForUnit(grunt, soldier));

        World.Spawn(Prefabs.units[8], 0, 0, "UnitCommander");
        World.Spawn(Prefabs.units[9], 0, 1, "UnitScientist");
        Assert.Equal(35, battle.ModifiedAttackDamageForUnit(soldier, grunt));
        Assert.Equal(10, battle.ModifiedAttackDamageForUnit(grunt, soldier));

        Unit gambler = World.Spawn(Prefabs.units[5], 0, 8, "UnitGambler");
        HashSet<int> rolls = new HashSet<int>();
        for (int i = 0; i < 200; i++)
        {
            rolls.Add(battle.ModifiedAttackDamageForUnit(gambler, grunt));
        }
        Assert.Equal(new HashSet<int> { 0, 60 }, rolls);
    }

    /// <summary>
    /// Hard mode sets a budget of 12 action points, and the grunt deals 25 to the soldier against
    /// 20 in the normal-mode test. The asserts also pin its speed at 4 and the ranges and damage
    /// size shown.
    /// </summary>
    [Fact]
    public void HardModeStrengthensTheComputerAndRaisesTheBudget()
    {
        World.Start();
        World.data.isHardMode = true;
        BattleManager battle = World.Battle(4);
        Assert.Equal(12, battle.maxActionPoints);
        Unit grunt = World.UnitAt(4, 7);
        Assert.Equal(25, battle.ModifiedAttackDamageForUnit(grunt, World.UnitAt(2, 4)));
        Assert.Equal(4, battle.ModifiedSpeedForUnit(grunt));
        Assert.Equal(5, battle.ModifiedMaxRangeForUnit(World.UnitAt(9, 6).attackInfo));
        Assert.Equal(1, battle.ModifiedDamageSizeForUnit(World.UnitAt(9, 6).attackInfo));
        Assert.Equal(3, battle.ModifiedMaxRangeForUnit(World.UnitAt(2, 4).attackInfo));
    }

    /// <summary>
    /// Assert.Equal compares the lists item by item, so the order of the hits matters too. The
    /// marine at (6,0) is hit only when the demolisher fires; with a gunner or ballistae as the
    /// attacker, only the two raiders are hit.
    /// </summary>
    [Fact]
    public void AreaAttacksHitEnemiesAroundTheCentreAndAlliesOnlyWithFriendlyFire()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        Unit target = World.Spawn(Prefabs.enemies["Raider"], 6, 1, "EnemyRaider");
        Unit nearEnemy = World.Spawn(Prefabs.enemies["Raider"], 7, 1, "EnemyRaider");
        Unit nearAlly = World.Spawn(Prefabs.units[10], 6, 0, "UnitMarine");
        Unit demolisher = World.Spawn(Prefabs.units[3], 4, 1, "UnitDemolisher");
        Unit gunner = World.Spawn(Prefabs.units[14], 5, 0, "UnitGunner");

        AttackEffect effect = demolisher.gameObject.AddComponent<AttackEffect>();
        effect.attacker = demolisher;
        effect.target = target;
        effect.battleManager = battle;
        Assert.Equal(new List<Unit> { target, nearEnemy, nearAlly }, effect.UnitsHit());

        effect.attacker = gunner;
        Assert.Equal(new List<Unit> { target, nearEnemy }, effect.UnitsHit());

        effect.attacker = World.Spawn(Prefabs.units[16], 7, 0, "UnitBallistae");
        Assert.Equal(new List<Unit> { target, nearEnemy }, effect.UnitsHit());
    }

    /// <summary>
    /// After the kill, the astronaut's health goes from 40 to 100, and no Death1 or Death2 clone
    /// remains after a second. The brute's kill raises its power to 35 and stores 5 in
    /// Game.instance.rogueAttackModifiers for its squad slot.
    /// </summary>
    [Fact]
    public void KillsHealTheAstronautAndStrengthenTheBrute()
    {
        World.Start();
        BattleManager battle = World.Battle(1);
        Unit astronaut = World.Spawn(Prefabs.units[6], 4, 6, "UnitAstronaut");
        astronaut.health = 40;
        World.UnitAt(4, 7).health = 10;
        GameHost.Tap(4, 6);
        GameHost.Tap(4, 7);
        Engine.RunFor(1);
        Assert.Null(World.UnitAt(4, 7));
        Assert.Null(GameObject.Find("Death1(Clone)"));
        Assert.Null(GameObject.Find("Death2(Clone)"));
        Assert.Equal(100, astronaut.health);

        Unit brute = World.UnitAt(1, 4);
        World.Spawn(Prefabs.enemies["Grunt"], 1, 3, "EnemyGrunt").health = 10;
        GameHost.Tap(1, 4);
        GameHost.Tap(1, 3);
        Engine.RunFor(1);
        Assert.Equal(35, brute.attackInfo.power);
        Assert.Equal(5, Game.instance.rogueAttackModifiers[brute.squadIndex]);
        World.NoErrors();
    }

    /// <summary>
    /// With unit 11 in squad slot 4, two forced switches of two seconds each bring the turn back to
    /// the player (0), with the soldier healed from 50 to 55.
    /// </summary>
    [Fact]
    public void StarQueensHealThePlayerAtTheStartOfItsTurn()
    {
        World.Start();
        World.data.SetUnit(4, 11);
        BattleManager battle = World.Battle(4);
        Unit soldier = World.UnitAt(2, 4);
        soldier.health = 50;
        battle.ForceSwitchTurnsEarly();
        Engine.RunFor(2);
        battle.ForceSwitchTurnsEarly();
        Engine.RunFor(2);
        Assert.Equal(0, battle.currentTurn);
        Assert.Equal(55, soldier.health);
    }

    /// <summary>
    /// The turn stays at 0 after one move by the unit at (2,4), passes to the computer (1) after
    /// the tap at (3,5), and EndPlayerTurn during that turn leaves it at 1.
    /// </summary>
    [Fact]
    public void TheTurnPassesWhenTheBudgetOrTheSidesPointsRunOut()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        foreach (Unit unit in battle.sceneQueryHelper.UnitsWithPrefix("Unit"))
        {
            if (unit != World.UnitAt(2, 4))
            {
                unit.actionPoints = 0;
            }
        }
        GameHost.Tap(2, 4);
        GameHost.Tap(3, 4);
        Engine.RunFor(1);
        Assert.Equal(0, battle.currentTurn);
        GameHost.Tap(3, 5);
        Engine.RunFor(1);
        Assert.Equal(1, battle.currentTurn);

        battle.EndPlayerTurn();
        Assert.Equal(1, battle.currentTurn);
    }

    /// <summary>
    /// A drag from x 500 to 400 moves the camera 100 pixels the other way, at 240/768 world units
    /// per pixel. That is the Camera stub's 2*orthographicSize/768 for a size of 120. A drag to x
    /// 100000 stops the camera 160 units inside the left edge of the battle's BoxCollider.
    /// </summary>
    [Fact]
    public void DraggingMovesTheCameraWithinTheBattleAndIsNotATap()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        Transform camera = Camera.main.transform;
        Vector3 start = camera.position;
        Input.mousePosition = new Vector3(500, 400, 0);
        battle.SendMessage("OnMouseDown");
        Input.mousePosition = new Vector3(400, 400, 0);
        battle.SendMessage("OnMouseDrag");
        Engine.Frame();
        Assert.Equal(start.x + 100 * 240f / 768, camera.position.x, 3);
        battle.SendMessage("OnMouseUp");
        Assert.Null(battle.selectedUnit);

        Input.mousePosition = new Vector3(500, 400, 0);
        battle.SendMessage("OnMouseDown");
        Input.mousePosition = new Vector3(100000, 400, 0);
        battle.SendMessage("OnMouseDrag");
        Engine.Frame();
        BoxCollider box = battle.GetComponent<BoxCollider>();
        Assert.Equal(box.bounds.min.x + 160, camera.position.x, 3);
    }
}
