/*
 * Checks the computer side of a battle in two ways. One test runs a whole enemy turn frame by
 * frame. The others ask AIEvaluator.DetermineNextAction for single decisions on the current
 * BattleManager, after moving units or changing action points and the alert distance, and read
 * back the chosen unit, action type and target.
 */
using Example;
using UnityEngine;
using Xunit;

public class ComputerTurnTests
{
    /// <summary>
    /// A fresh evaluator is built on every call, so each call returns one decision based on the
    /// battle's state at that moment.
    /// </summary>
    static AIEvaluator.AIAction Next()
    {
        return new AIEvaluator().DetermineNextAction(BattleManager.instance);
    }

    [Fact]
    public void ComputerUnitsCloseInAttackAndHandTheTurnBack()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        Unit raider = World.UnitAt(8, 3);
        GameHost.Run("send LevelUI OnEndTurnPressed");
        Assert.Equal(1, battle.currentTurn);
        // The loop is capped at 1200 frames so a turn that never ends fails the assertion below
        // instead of hanging.
        for (int i = 0; i < 1200 && battle.currentTurn != 0; i++)
        {
            Engine.Frame();
        }
        Assert.Equal(0, battle.currentTurn);
        // After the enemy turn the unit at (1,7) is below 80 health, the raider has moved left of
        // column 8, and the brute is still at (16,4).
        Assert.True(World.UnitAt(1, 7).health < 80);
        Assert.True(raider.transform.position.x < 8 * TileHelper.tileSize);
        Assert.Equal("EnemyBrute", World.UnitAt(16, 4).name);
        Assert.Contains("Your Turn", GameHost.Show());
        World.NoErrors();
    }

    [Fact]
    public void AnAttackInReachComesFirstOnThePreviousTargetElseTheWeakest()
    {
        World.Start();
        World.Battle(4);
        Unit grunt = World.UnitAt(4, 7);
        Unit marine = World.Spawn(Prefabs.units[10], 4, 6, "UnitMarine");
        Unit pilot = World.Spawn(Prefabs.units[12], 5, 7, "UnitPilot");

        // With a marine and a pilot placed next to the grunt, the grunt attacks first and picks
        // the pilot. Setting previousTarget changes the pick to the marine.
        AIEvaluator.AIAction action = Next();
        Assert.Equal(grunt, action.unit);
        Assert.Equal(AIEvaluator.AIAction.AIActionType.Attack, action.action);
        Assert.Equal(pilot, action.targetAttack);

        grunt.previousTarget = marine;
        Assert.Equal(marine, Next().targetAttack);

        // Once the grunt is flagged as already used, the next decision is a move by a different
        // unit.
        grunt.aiWasUsedPreviously = true;
        action = Next();
        Assert.Equal(AIEvaluator.AIAction.AIActionType.Move, action.action);
        Assert.NotEqual(grunt, action.unit);
    }

    [Fact]
    public void OnlyAlertedUnitsActAndNoActionLeftIsNull()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        Unit brute = World.UnitAt(16, 4);
        foreach (Unit enemy in battle.sceneQueryHelper.UnitsWithPrefix("Enemy"))
        {
            // Only the brute keeps action points, and at the default alert distance it does not
            // act, so the evaluator returns null.
            enemy.actionPoints = enemy == brute ? 2 : 0;
        }
        Assert.Null(Next());

        // Raising the alert distance to 20 lets the brute act, moving two tiles from (16,4) to
        // (14,4).
        battle.distanceBeforeEnemyAlerted = 20;
        AIEvaluator.AIAction action = Next();
        Assert.Equal(brute, action.unit);
        Assert.Equal(new Vector3(14 * TileHelper.tileSize, 4 * TileHelper.tileSize, 0), action.targetMove.position);
    }
}
