/*
 * Drives the lobby with cell presses and checks which cells are locked or playable, hard mode, the
 * gauntlet and skirmish dialogs, and which scene loads. World.Start(true) is used where cells 27,
 * 28 and 30 must be open; a plain World.Start leaves them locked. GameHost.Show is read as a text
 * dump of labels and cell states, so several assertions match exact substrings including newlines.
 */
using Example;
using UnityEngine;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void CellsStartBattlesToggleHardModeAndOpenTheirDialogs()
    {
        World.Start();
        // On a fresh start cells 2, 27 and 28 are locked. Pressing them begins no battle and opens
        // no dialog, so updateBattlesBegan stays 0.
        GameHost.Run("send Cell2 OnPressed");
        GameHost.Run("send Cell27 OnPressed");
        GameHost.Run("send Cell28 OnPressed");
        Assert.Equal(0, World.data.updateBattlesBegan);
        Assert.Contains("cell 27 locked (skirmish)\n  cell 28 locked (gauntlet)", GameHost.Show());
        Assert.Null(GameObject.Find("SkirmishDialog(Clone)"));

        World.Start(true);

        // Cell 30 toggles hard mode. The first press turns it on and shows the label, and the
        // second turns it off and saves 0 under hard_mode.
        GameHost.Run("send Cell30 OnPressed");
        Assert.True(World.data.isHardMode);
        Assert.Contains("HardModeLabel: Hard Mode", GameHost.Show());
        Assert.Contains("cell 30 playable (hard mode on)", GameHost.Show());
        GameHost.Run("send Cell30 OnPressed");
        Assert.DoesNotContain("HardModeLabel", GameHost.Show());
        Assert.Equal(0, PlayerPrefs.GetInt("hard_mode"));

        // The first gauntlet press shows an explanation dialog, and cancel stays in the lobby. The
        // second press skips the dialog and loads Skirmish with rogueMode set.
        GameHost.Run("send Cell28 OnPressed");
        Assert.Contains("The gauntlet is a run of random floors", GameHost.Show());
        GameHost.Run("send ErrorDialog OnButtonPressed button_cancel");
        Assert.Equal("Lobby", Application.loadedLevelName);
        GameHost.Run("send Cell28 OnPressed");
        Assert.Null(GameObject.Find("ErrorDialog(Clone)"));
        GameHost.Run("wait 1");
        Assert.Equal("Skirmish", Application.loadedLevelName);
        Assert.True(Game.instance.rogueMode);

        Game.instance.GetComponent<SceneTransitioner>().Transition("Lobby");
        GameHost.Run("wait 1");
        GameHost.Run("send Cell1 OnPressed");
        GameHost.Run("wait 1");
        Assert.Equal("Battle1", Application.loadedLevelName);
        World.NoErrors();
    }

    [Fact]
    public void TheSkirmishDialogSetsTheDifficultyAndStartsOnlyOnOk()
    {
        World.Start(true);
        GameHost.Run("send Cell27 OnPressed");
        Assert.Contains("LabelDifficulty: Difficulty: Soldier", GameHost.Show());
        // Gem4 selects difficulty 4, labelled Elite, and higher gems are dimmed, so Gem5 ends at
        // alpha 0.25.
        GameHost.Run("send Gem4 OnClick");
        Assert.Contains("LabelDifficulty: Difficulty: Elite", GameHost.Show());
        Assert.Equal(4, Game.instance.skirmishDifficulty);
        Assert.Equal(0.25f, GameObject.Find("Gem5").GetComponent<UI2DSprite>().alpha);
        // Cancel returns to the lobby but keeps the chosen difficulty, as the reopened dialog
        // shows. Only OK loads Skirmish, whose generator then reports difficulty 4.
        GameHost.Run("send SkirmishDialog OnButtonPressed button_cancel");
        GameHost.Run("wait 1");
        Assert.Equal("Lobby", Application.loadedLevelName);

        GameHost.Run("send Cell27 OnPressed");
        Assert.Contains("Difficulty: Elite", GameHost.Show());
        GameHost.Run("send SkirmishDialog OnButtonPressed button_ok");
        GameHost.Run("wait 1");
        Assert.Equal("Skirmish", Application.loadedLevelName);
        Assert.Equal(4, World.Call<int>(BattleManager.instance.GetComponent<RandomBattleGenerator>(), "Difficulty"));
    }

    [Fact]
    public void CellsShowTheBetterRankAndOpenAfterABeatenLevel()
    {
        World.Start();
        // Level 1 is recorded twice, and its cell shows the larger gem count (2) with the
        // hard-mode count (1) separately. Level 2 at 0 gems shows no gems, and beating level 3
        // opens cell 4 while cell 5 stays locked. Cells 26 and 29 are not listed at all.
        World.data.RegisterLevelComplete(1, 2, false);
        World.data.RegisterLevelComplete(1, 1, true);
        World.data.RegisterLevelComplete(2, 0, false);
        World.data.RegisterLevelComplete(3, 3, true);
        World.Restart();
        string lobby = GameHost.Show();
        Assert.Contains("cell 1 playable gems 2 (1 hard)", lobby);
        Assert.Contains("cell 2 playable\n", lobby);
        Assert.Contains("cell 3 playable gems 3 (3 hard)", lobby);
        Assert.Contains("cell 4 playable\n", lobby);
        Assert.Contains("cell 5 locked\n", lobby);
        Assert.DoesNotContain("cell 26", lobby);
        Assert.DoesNotContain("cell 29", lobby);
    }
}
