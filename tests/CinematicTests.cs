/*
 * Drives battles through GameHost commands and taps to check how chat lines are sequenced. Intro
 * lines advance one per OnChatPressed, and a tap on a unit is ignored while chat is showing. The
 * turn banner follows the last intro line, and outro lines hold back the complete menu until they
 * are pressed through. The other tests check that a level with no lines shows no chat, that
 * starting from a lobby cell brings the intro back, and when the rating request dialog appears.
 * Each test begins with World.Start.
 */
using Example;
using UnityEngine;
using Xunit;

public class CinematicTests
{
    [Fact]
    public void IntroLinesShowOnePerTapThenTheBannerAndTheOutroBeforeTheResult()
    {
        World.Start();
        BattleManager battle = World.Battle(3);
        Assert.Contains("ChatLabel: Commander: Scans show a patrol", GameHost.Show());
        // While the intro chat is up, tapping the soldier's tile (2,4) must not select it, so
        // selectedUnit stays null.
        GameHost.Tap(2, 4);
        Assert.Null(battle.selectedUnit);
        GameHost.Run("send LevelUI OnChatPressed");
        Assert.Contains("ChatLabel: Soldier: Then we go in quiet", GameHost.Show());
        // After these two further presses the chat is gone and the turn banner shows instead.
        GameHost.Run("send LevelUI OnChatPressed");
        GameHost.Run("send LevelUI OnChatPressed");
        Assert.DoesNotContain("ChatLabel", GameHost.Show());
        Assert.Contains("TurnLabel: Your Turn", GameHost.Show());
        GameHost.Run("wait 2");

        // Forcing a win plays the outro lines first, and the complete menu is created only after
        // two presses clear them.
        battle.LevelComplete();
        Engine.Frame();
        Assert.Contains("ChatLabel: Soldier: The mine is clear.", GameHost.Show());
        Assert.Null(GameObject.Find("LevelCompleteMenu(Clone)"));
        GameHost.Run("send LevelUI OnChatPressed");
        GameHost.Run("send LevelUI OnChatPressed");
        Assert.NotNull(GameObject.Find("LevelCompleteMenu(Clone)"));

        GameHost.Run("send LevelCompleteMenu OnReplayPressed");
        // Replaying the level from the complete menu starts it again without the intro chat.
        GameHost.Run("wait 3");
        Assert.DoesNotContain("ChatLabel", GameHost.Show());
        World.NoErrors();
    }

    [Fact]
    public void ALevelWithoutLinesHasNoChatAndCellsBringTheIntroBack()
    {
        World.Start();
        World.Battle(4);
        Assert.DoesNotContain("ChatLabel", GameHost.Show());

        // Starting level 3 twice in a row leaves no chat showing once the second start has
        // settled.
        World.Battle(3);
        World.Battle(3);
        Assert.DoesNotContain("ChatLabel", GameHost.Show());
        // The second argument is the gem count and the third the hard-mode flag, as the lobby
        // tests show. After level 2 is recorded, pressing cell 3 in the lobby shows the chat
        // again.
        World.data.RegisterLevelComplete(2, 1, false);
        Game.instance.GetComponent<SceneTransitioner>().Transition("Lobby");
        Engine.RunFor(1);
        GameHost.Run("send Cell3 OnPressed");
        GameHost.Run("wait 3");
        Assert.Contains("ChatLabel", GameHost.Show());
    }

    [Fact]
    public void FromLevelSixTheRateRequestIsAskedOnceAndOkOpensTheStore()
    {
        World.Start();
        // Level 5 raises no dialog, but level 6 asks for a rating. Pressing OK writes an OpenURL
        // line to the captured output, and level 7 does not ask again.
        World.Battle(5);
        Assert.Null(GameObject.Find("YesNoDialog(Clone)"));
        World.Battle(6);
        Assert.Contains("Would you rate it?", GameHost.Show());
        string output = World.Output(() => GameHost.Run("send YesNoDialog OnButtonPressed button_ok"));
        Assert.Contains("OpenURL: market://details?id=", output);
        World.Battle(7);
        Assert.Null(GameObject.Find("YesNoDialog(Clone)"));
    }

    [Fact]
    public void AfterAnUpdateTheRequestComesBackPastFiveBattles()
    {
        World.Start();
        // Both prompts are marked as already shown and the saved data version is set to 0, then
        // the game restarts so these saved values are read again.
        PlayerPrefs.SetInt("rate_request_shown", 1);
        PlayerPrefs.SetInt("update_rate_request_shown", 1);
        PlayerPrefs.SetInt("data_version", 0);
        PlayerPrefs.Save();
        World.Restart();
        // Five battles pass with no dialog, and the sixth shows the message for the new version.
        for (int i = 0; i < 5; i++)
        {
            World.Battle(2);
            Assert.Null(GameObject.Find("YesNoDialog(Clone)"));
        }
        World.Battle(2);
        Assert.Contains("Thanks for playing the new version!", GameHost.Show());
    }
}
