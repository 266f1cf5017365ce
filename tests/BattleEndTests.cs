/*
 * xUnit tests for how a battle ends: which menu opens, what GameData keeps as ranks and unlocks,
 * and which achievement keys PlayerPrefs holds. Each test starts from World.Start(), loads a level
 * with World.Battle, and drives it with GameHost taps or commands and Engine frames. It then reads
 * the outcome from GameHost.Show(), World.data and PlayerPrefs, expecting currentTurn to be -1
 * once a battle is over.
 */
using Example;
using UnityEngine;
using Xunit;

public class BattleEndTests
{
    /// <summary>
    /// The enemy at (4,7) is cut to 10 health, and one attack from the unit at (1,7) is expected to
    /// win within a second. Once the battle is won, a tap selects nothing. After the restart, the
    /// lobby shows cell 2 locked behind 3 gems, cell 3 playable, and unit 6 (the slot spawned as
    /// the Astronaut elsewhere) unlocked.
    /// </summary>
    [Fact]
    public void AWinSavesTheRankUnlocksTheUnitAndOpensTheCompleteMenu()
    {
        World.Start();
        BattleManager battle = World.Battle(2);
        World.UnitAt(4, 7).health = 10;
        GameHost.Tap(1, 7);
        GameHost.Tap(4, 7);
        Engine.RunFor(1);
        Assert.Equal(-1, battle.currentTurn);
        Assert.Contains("[LevelCompleteMenu(Clone)]", GameHost.Show());
        Assert.Contains("UnlockedName: Astronaut", GameHost.Show());
        Assert.Equal(1, PlayerPrefs.GetInt("achievement_ThreeStarGeneral"));
        GameHost.Tap(2, 4);
        Assert.Null(battle.selectedUnit);

        World.Restart();
        string lobby = GameHost.Show();
        Assert.Contains("cell 2 locked gems 3", lobby);
        Assert.Contains("cell 3 playable", lobby);
        Assert.True(World.data.IsUnitUnlocked(6));
        World.NoErrors();
    }

    /// <summary>
    /// Only the unit at (1,7) keeps the player's side, on 5 health. The loop waits at most 600
    /// frames for currentTurn to reach -1, so a battle that never ends fails the assertions instead
    /// of hanging. Level 4 must stay unbeaten.
    /// </summary>
    [Fact]
    public void LosingEveryUnitOpensTheFailureMenu()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        foreach (Unit unit in battle.sceneQueryHelper.UnitsWithPrefix("Unit"))
        {
            if (unit != World.UnitAt(1, 7))
            {
                Object.Destroy(unit.gameObject);
            }
        }
        World.UnitAt(1, 7).health = 5;
        GameHost.Run("send LevelUI OnEndTurnPressed");
        for (int i = 0; i < 600 && battle.currentTurn != -1; i++)
        {
            Engine.Frame();
        }
        Assert.Contains("[LevelFailureMenu(Clone)]", GameHost.Show());
        Assert.DoesNotContain("LevelCompleteMenu", GameHost.Show());
        Assert.Equal(1, PlayerPrefs.GetInt("achievement_RememberTheFallen"));
        Assert.False(World.data.LevelBeaten(4));
    }

    /// <summary>
    /// LevelWon is called by name. ReachPosition counts only once a unit stands on the tile at
    /// (3,4) tagged GoalPosition, and under KillLeader, deactivating the unit at (4,7) is enough.
    /// With every unit inactive, the failure menu must open and the complete menu must not, so the
    /// loss is checked first.
    /// </summary>
    [Fact]
    public void EachWinConditionAndALossCheckedFirst()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        Assert.False(World.Call<bool>(battle, "LevelWon"));
        battle.winCondition = BattleManager.BattleWinCondition.ReachPosition;
        battle.sceneQueryHelper.EntityAtPosition(new Vector3(3 * TileHelper.tileSize, 4 * TileHelper.tileSize, 0), battle.sceneQueryHelper.groundContainer).tag = "GoalPosition";
        Assert.False(World.Call<bool>(battle, "LevelWon"));
        World.UnitAt(2, 4).transform.position = new Vector3(3 * TileHelper.tileSize, 4 * TileHelper.tileSize, 0);
        Assert.True(World.Call<bool>(battle, "LevelWon"));

        battle.winCondition = BattleManager.BattleWinCondition.KillEverything;
        Assert.False(World.Call<bool>(battle, "LevelWon"));
        battle.winCondition = BattleManager.BattleWinCondition.KillLeader;
        World.UnitAt(4, 7).gameObject.SetActive(false);
        Assert.True(World.Call<bool>(battle, "LevelWon"));

        foreach (Unit unit in battle.sceneQueryHelper.Units())
        {
            unit.gameObject.SetActive(false);
        }
        battle.ForceSwitchTurnsEarly();
        Engine.Frame();
        Assert.Contains("LevelFailureMenu", GameHost.Show());
        Assert.DoesNotContain("LevelCompleteMenu", GameHost.Show());
    }

    /// <summary>
    /// Survive with winConditionExtraData 1 and enemies alerted at distance 0: the forced switch
    /// gives the computer turn 1, and five seconds must end in a win.
    /// </summary>
    [Fact]
    public void SurviveIsWonWhenTheRoundsHavePassed()
    {
        World.Start();
        BattleManager battle = World.Battle(4);
        battle.winCondition = BattleManager.BattleWinCondition.Survive;
        battle.winConditionExtraData = 1;
        battle.distanceBeforeEnemyAlerted = 0;
        battle.ForceSwitchTurnsEarly();
        Assert.Equal(1, battle.currentTurn);
        Engine.RunFor(5);
        Assert.Equal(-1, battle.currentTurn);
        Assert.Contains("LevelCompleteMenu", GameHost.Show());
    }

    /// <summary>
    /// For level 5, the later normal rank 1 does not replace the 2, and hard mode keeps its own 3.
    /// A rank of 0 still marks level 6 beaten.
    /// </summary>
    [Fact]
    public void RanksAreKeptPerDifficultyAndASkipCountsAsBeaten()
    {
        World.Start();
        GameData data = World.data;
        data.RegisterLevelComplete(5, 2, false);
        data.RegisterLevelComplete(5, 1, false);
        data.RegisterLevelComplete(5, 3, true);
        Assert.Equal(2, data.LevelRank(5, false));
        Assert.Equal(3, data.LevelRank(5, true));
        Assert.False(data.LevelBeaten(6));
        data.RegisterLevelComplete(6, 0, false);
        Assert.True(data.LevelBeaten(6));
        Assert.Equal(0, data.LevelRank(6, false));
    }

    /// <summary>
    /// Five copies of unit 15 with every level at rank 3 earn the five listed keys but not
    /// EveryoneIsSpecial. Bravo, set above, is expected back at 0 after the second World.Start, so
    /// starting again must clear the stored keys.
    /// </summary>
    [Fact]
    public void AchievementsFollowTheSquadAndEveryLevelsRank()
    {
        World.Start();
        for (int i = 0; i < 5; i++)
        {
            World.data.SetUnit(i, 15);
        }
        for (int level = 1; level <= 25; level++)
        {
            World.data.RegisterLevelComplete(level, 3, level == 25);
        }
        World.Battle(5).AwardLevelCompleteAchievements();
        foreach (string name in new[] { "Chapter1", "ScatterShot", "OneTrickyPony", "Bravo", "ThreeStarGeneral" })
        {
            Assert.Equal(1, PlayerPrefs.GetInt("achievement_" + name));
        }
        Assert.Equal(0, PlayerPrefs.GetInt("achievement_EveryoneIsSpecial"));

        World.Start();
        int[] ladies = { 3, 5, 11, 1, 12 };
        for (int i = 0; i < 5; i++)
        {
            World.data.SetUnit(i, ladies[i]);
        }
        World.data.RegisterLevelComplete(1, 2, false);
        World.Battle(4).AwardLevelCompleteAchievements();
        Assert.Equal(1, PlayerPrefs.GetInt("achievement_LadysNight"));
        Assert.Equal(1, PlayerPrefs.GetInt("achievement_EveryoneIsSpecial"));
        Assert.Equal(0, PlayerPrefs.GetInt("achievement_Bravo"));
        Assert.Equal(0, PlayerPrefs.GetInt("achievement_WatchMyBack"));
    }
}
