/*
 * Tests the squad selection menu, opened either from the result screen after a won battle or from
 * the battle's own UI. Cells and slots are driven by name through GameHost.Run messages, and the
 * stored squad is read back from GameData. When the menu is closed in battle after a change, a
 * dialog offers to restart the battle; the tests check accepting it, declining it and the later
 * reopening.
 */
using Example;
using UnityEngine;
using Xunit;

public class SquadTests
{
    static void OpenFromResultScreen()
    {
        World.Battle(2).LevelComplete();
        // This lets the result menu appear before it is sent the squad message.
        Engine.RunFor(2);
        GameHost.Run("send LevelCompleteMenu OnSquadSelectionPressed");
    }

    static void OpenInBattle()
    {
        World.Battle(2);
        GameHost.Run("send LevelUI OnSquadPressed");
    }

    [Fact]
    public void ADroppedUnitJoinsTheSquadAndTheBattleRestartsWithIt()
    {
        World.Start();
        // Unlocking unit 10 puts the Marine cell in the available grid.
        World.data.UnlockUnit(Prefabs.units[10]);
        OpenInBattle();
        string shown = GameHost.Show();
        Assert.Contains("MemberSlot2/CellUnitSniper(Clone): UnitSniper", shown);
        // The trailing newline makes the match run exactly to the end of the cell's line.
        Assert.Contains("AvailableGrid/CellUnitMarine: UnitMarine\n", shown);
        // The close button appears only when the menu is opened in battle; from the result screen
        // it is absent.
        Assert.True(GameObject.Find("CloseButton"));

        GameHost.Run("send CellUnitMarine OnPress");
        Assert.Contains("Name: Marine", GameHost.Show());
        GameHost.Run("send CellUnitMarine OnDragDropRelease MemberSlot2");
        Assert.Contains("MemberSlot2/CellUnitMarine(Clone): UnitMarine", GameHost.Show());
        GameHost.Run("send SquadSelectionMenu OnClosePressed");
        GameHost.Run("wait 1");
        Assert.Contains("Restart the battle with the new squad?", GameHost.Show());
        GameHost.Run("send YesNoDialog OnButtonPressed button_ok");
        // After the restart, the new member stands at (1,7).
        GameHost.Run("wait 3");
        Assert.Equal("UnitMarine", World.UnitAt(1, 7).name);

        // Restart clears the in-memory prefs, so squad position 1 (MemberSlot2) must come back
        // from the saved file.
        World.Restart();
        Assert.Equal(10, World.data.UnitIDAtSquadPosition(1));
        World.NoErrors();
    }

    [Fact]
    public void LockedUnitsCannotBePickedAndSlotsFollowTheirNames()
    {
        World.Start();
        OpenFromResultScreen();
        Assert.False(GameObject.Find("CloseButton"));
        GameObject gambler = GameObject.Find("CellUnitGambler");
        Assert.False(gambler.GetComponent<BoxCollider>().enabled);
        Assert.Equal("Locked", gambler.GetComponent<UI2DSprite>().sprite2D.name);
        // A drop from a locked cell changes nothing, so position 0 keeps unit 0.
        GameHost.Run("send CellUnitGambler OnDragDropRelease MemberSlot1");
        Assert.Equal(0, World.data.UnitIDAtSquadPosition(0));

        GameHost.Run("send CellUnitDoctor OnDragDropRelease MemberSlot4");
        // MemberSlot4 maps to squad position 3, and the Doctor has unit id 2.
        Assert.Equal(2, World.data.UnitIDAtSquadPosition(3));
        GameHost.Run("send MemberSlot4 OnPress");
        Assert.Contains("Name: Doctor", GameHost.Show());
    }

    [Fact]
    public void ADeclinedChangeIsNotAskedAgain()
    {
        World.Start();
        OpenInBattle();
        GameHost.Run("send CellUnitDoctor OnDragDropRelease MemberSlot1");
        GameHost.Run("send SquadSelectionMenu OnClosePressed");
        GameHost.Run("wait 1");
        GameHost.Run("send YesNoDialog OnButtonPressed button_cancel");
        GameHost.Run("wait 1");
        Assert.Null(GameObject.Find("YesNoDialog(Clone)"));
        // Declining keeps the current battle loaded.
        Assert.Equal("Battle2", Application.loadedLevelName);

        GameHost.Run("send LevelUI OnSquadPressed");
        // Reopening and leaving without a new change shows no dialog.
        GameHost.Run("send SquadSelectionMenu OnBackPressed");
        GameHost.Run("wait 1");
        Assert.Null(GameObject.Find("YesNoDialog(Clone)"));
    }
}
