/*
 * Plays battles with taps given in tile coordinates and checks the player's side: the level 1
 * tutorial, selecting, moving and attacking with their action point costs, and the stats popup and
 * health bars. Engine.RunFor and wait commands let moves and attacks finish animating before
 * positions and health are read.
 */
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

public class PlayerTurnTests
{
    [Fact]
    public void LevelOneTutorialCanBePlayedThroughAndIsSaved()
    {
        World.Start();
        GameHost.Run("send Cell1 OnPressed");
        GameHost.Run("wait 3");
        Assert.Contains("Tap the marked soldier", GameHost.Show());
        // During the tutorial a tap on (3,4) selects nothing. After (2,4) is tapped, a tap on
        // (8,8) leaves a unit selected.
        GameHost.Run("tap 3 4");
        Assert.Null(BattleManager.instance.selectedUnit);
        GameHost.Run("tap 2 4");
        GameHost.Run("tap 8 8");
        Assert.NotNull(BattleManager.instance.selectedUnit);
        // The scripted tutorial steps move and attack, with waits in between so each animation
        // completes before the next tap.
        foreach (string command in new[] { "tap 4 4", "wait 1", "tap 4 7", "wait 1", "tap 1 7", "tap 4 7", "wait 2" })
        {
            GameHost.Run(command);
        }
        Assert.Contains("Tap to carry on", GameHost.Show());
        GameHost.Run("tap 8 8");
        // The final tap saves tutorial_complete as 1 and removes the tutorial label, and the grunt
        // is gone by this point.
        Assert.Equal(1, PlayerPrefs.GetInt("tutorial_complete"));
        Assert.DoesNotContain("TutorialLabel", GameHost.Show());
        Assert.Null(GameObject.Find("EnemyGrunt"));
        World.NoErrors();
    }

    [Fact]
    public void TapsSelectMoveAttackAndSpendThePoints()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        Unit soldier = World.UnitAt(2, 4);
        GameHost.Tap(2, 4);
        Assert.Equal(soldier, battle.selectedUnit);
        // The soldier at (2,4) highlights 20 move tiles and 9 attack tiles.
        Assert.Contains("highlights: 20 move, 9 attack", GameHost.Show());

        // Moving two tiles to (4,4) uses one of the soldier's two action points. The camera
        // follows it on x and the soldier stays selected.
        GameHost.Tap(4, 4);
        Engine.RunFor(1);
        Assert.Equal(soldier, World.UnitAt(4, 4));
        Assert.Equal(soldier.transform.position.x, Camera.main.transform.position.x);
        Assert.Equal(1, soldier.actionPoints);
        Assert.Equal(soldier, battle.selectedUnit);

        // Attacking the unit at (4,7) takes its health from 60 to 35 and spends the last point. A
        // soldier with no points left is tinted to half grey.
        GameHost.Tap(4, 7);
        Engine.RunFor(1.5f);
        Assert.Equal(60 - 25, World.UnitAt(4, 7).health);
        Assert.Null(GameObject.Find("NumberPopup(Clone)"));
        Assert.Equal(0, soldier.actionPoints);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), soldier.transform.GetChild(0).GetComponent<SpriteRenderer>().color);

        Unit brute = World.UnitAt(1, 4);
        // With the brute selected, a tap on (7,7) neither moves it nor spends its two points.
        GameHost.Tap(1, 4);
        GameHost.Tap(7, 7);
        Assert.Equal(brute, World.UnitAt(1, 4));
        Assert.Equal(2, brute.actionPoints);

        GameHost.Run("send LevelUI OnEndTurnPressed");
        Assert.Equal(1, battle.currentTurn);
        Assert.Contains("Enemy Turn", GameHost.Show());
        World.NoErrors();
    }

    [Fact]
    public void StatsPopupShowsTheSelectedUnitAndHealthBarsFollowHealth()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        GameHost.Tap(2, 4);
        // While the stats popup is open, selecting another unit updates the popup to show that
        // unit.
        GameHost.Run("send LevelUI OnStatsPressed");
        Assert.Contains("Name: Soldier", GameHost.Show());
        GameHost.Tap(1, 4);
        Assert.Contains("Name: Brute", GameHost.Show());
        // Reselecting the soldier and tapping (3,4) leaves its action points at 2.
        GameHost.Tap(2, 4);
        GameHost.Tap(3, 4);
        Assert.Equal(2, World.UnitAt(2, 4).actionPoints);

        // Setting health to 50 and running one frame makes some UISprite under LevelUI 24 wide,
        // which is the health bar resized.
        World.UnitAt(2, 4).health = 50;
        Engine.Frame();
        Assert.Contains(24, new List<int>(System.Array.ConvertAll(LevelUI.instance.GetComponentsInChildren<UISprite>(), s => s.width)));
    }
}
