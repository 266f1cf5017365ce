/*
 * Boots a fresh game and checks that the lobby shows level 1 playable, later cells locked, cell 27
 * marked as skirmish, and no errors.
 */
using Example;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void HostStartsInTheLobbyWithItsLevelCells()
    {
        World.Start();
        string shown = GameHost.Show();
        Assert.Contains("scene Lobby", shown);
        Assert.Contains("cell 1 playable", shown);
        Assert.Contains("cell 2 locked", shown);
        Assert.Contains("cell 27 locked (skirmish)", shown);
        World.NoErrors();
    }
}
