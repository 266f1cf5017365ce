/*
 * Checks the level complete and level failure menus: which scene each button loads, the skip,
 * share and reward flows, and how labels, share keys and panels change in hard, skirmish and
 * gauntlet modes. Won and Lost start a level and force its result. Press sends a method to a named
 * menu. Each helper runs the engine for a few seconds so menus and scene loads finish before the
 * assertions.
 */
using Example;
using UnityEngine;
using Xunit;

public class ResultScreenTests
{
    /// <summary>
    /// Forces a win through LevelComplete, then runs two seconds so the complete menu is up.
    /// </summary>
    static BattleManager Won(int level)
    {
        BattleManager battle = World.Battle(level);
        battle.LevelComplete();
        Engine.RunFor(2);
        return battle;
    }

    /// <summary>
    /// Calls LevelFailed by name through World.Call, then waits two seconds for the failure menu.
    /// </summary>
    static BattleManager Lost(int level)
    {
        BattleManager battle = World.Battle(level);
        World.Call<object>(battle, "LevelFailed");
        Engine.RunFor(2);
        return battle;
    }

    /// <summary>
    /// Runs three seconds after the send so any scene load the button starts has completed.
    /// </summary>
    static void Press(string menu, string method)
    {
        GameHost.Run("send " + menu + " " + method);
        Engine.RunFor(3);
    }

    [Fact]
    public void CompleteScreenLeadsToTheNextLevelTheSameLevelOrTheLobby()
    {
        World.Start();
        Won(2);
        string shown = GameHost.Show();
        Assert.Contains("[LevelCompleteMenu(Clone)]", shown);
        // The header carries a TweenScale, and its background sprite is 903 wide.
        Assert.NotNull(GameObject.Find("Header").GetComponent<TweenScale>());
        Assert.Equal(903, GameObject.Find("HeaderBackground").GetComponent<UISprite>().width);
        // Next after level 2 loads Battle3. Replay reloads Battle3 and closes the menu, and Lobby
        // returns to the lobby.
        Press("LevelCompleteMenu", "OnNextLevelPressed");
        Assert.Equal("Battle3", Application.loadedLevelName);

        Won(3);
        Press("LevelCompleteMenu", "OnReplayPressed");
        Assert.Equal("Battle3", Application.loadedLevelName);
        Assert.Null(GameObject.Find("LevelCompleteMenu(Clone)"));

        Won(3);
        Press("LevelCompleteMenu", "OnLobbyPressed");
        Assert.Equal("Lobby", Application.loadedLevelName);
        World.NoErrors();
    }

    [Fact]
    public void FailureScreenSkipRegistersTheLevelAndMovesOn()
    {
        World.Start();
        Lost(4);
        Assert.Contains("[LevelFailureMenu(Clone)]", GameHost.Show());
        // After a loss on level 4, skip is offered. Pressing it records level 4 as beaten and
        // opens an unlock dialog for Commander. Dismissing that dialog writes an interstitial ad
        // line to output and loads Battle5.
        Assert.Contains("SkipLabel: Watch an ad to skip", GameHost.Show());
        GameHost.Run("send LevelFailureMenu OnSkipPressed");
        Assert.True(World.data.LevelBeaten(4));
        Assert.Contains("UnitName: Commander", GameHost.Show());
        Assert.Contains("[ad] interstitial shown", World.Output(() => Press("UnitUnlockedDialog", "OnButtonPressed button_ok")));
        Assert.Equal("Battle5", Application.loadedLevelName);

        // Losing level 4 again, now that it is beaten, finds no active ShareSkip object, and
        // Replay reloads Battle4.
        Lost(4);
        Assert.False(GameObject.Find("ShareSkip"));
        Press("LevelFailureMenu", "OnReplayPressed");
        Assert.Equal("Battle4", Application.loadedLevelName);
        World.NoErrors();
    }

    [Fact]
    public void SharingOnFacebookFailsToSignInAndATweetRewardsOnce()
    {
        World.Start();
        Won(2);
        // The Facebook share shows a sign-in error dialog, which OK closes.
        GameHost.Run("send LevelCompleteMenu OnShareFacebookPressed");
        Assert.Contains("Couldn't log into Facebook.", GameHost.Show());
        GameHost.Run("send ErrorDialog OnButtonPressed button_ok");

        // The first tweet success shows a message, and closing it unlocks Ballistae with an unlock
        // dialog.
        GameHost.Run("send Game TwitterInterfaceOnTweetSucceeded");
        Assert.Contains("Tweet Succeeded!", GameHost.Show());
        GameHost.Run("send ErrorDialog OnButtonPressed button_ok");
        Assert.Contains("UnitName: Ballistae", GameHost.Show());
        Assert.True(World.data.IsUnitUnlocked(Unit.types.Ballistae));
        GameHost.Run("send UnitUnlockedDialog OnButtonPressed button_ok");

        // A second tweet success still shows the message but opens no unlock dialog, so the reward
        // is given only once.
        GameHost.Run("send Game TwitterInterfaceOnTweetSucceeded");
        GameHost.Run("send ErrorDialog OnButtonPressed button_ok");
        Assert.Null(GameObject.Find("UnitUnlockedDialog(Clone)"));
    }

    [Fact]
    public void ShareKeysAndPanelsFollowTheMode()
    {
        World.Start();
        // With hard mode set before the win, the first gem shows the HardGem sprite. The share
        // keys use the Android variants, the level number is "2", and the ShareSpecial and
        // ShareSocialAndroid panels are active.
        World.data.isHardMode = true;
        Won(2);
        Assert.Equal("HardGem", GameObject.Find("Gem1").GetComponent<UI2DSprite>().sprite2D.name);
        Assert.Equal("[TWEET_ANDROID]", LevelCompleteMenu.TwitterKey(true));
        Assert.Equal("[TWEET_FAIL_ANDROID]", LevelCompleteMenu.TwitterKey(false));
        Assert.Equal("[FACEBOOK]", LevelCompleteMenu.FacebookKey(true));
        Assert.Equal("2", LevelCompleteMenu.ShareLevelNumber());
        Assert.True(GameObject.Find("ShareSpecial"));
        Assert.True(GameObject.Find("ShareSocialAndroid"));
        Assert.False(GameObject.Find("ShareSocialAndroidNoEveryplay"));

        // Switching to gauntlet floor 4 changes the keys to their gauntlet variants and the share
        // number to the floor. The tweet text reports 3 gems on floor 4.
        Game.instance.rogueMode = true;
        Game.instance.rogueFloor = 4;
        Assert.Equal("[TWEET_FAIL_GAUNTLET_ANDROID]", LevelCompleteMenu.TwitterKey(false));
        Assert.Equal("[FACEBOOK_GAUNTLET]", LevelCompleteMenu.FacebookKey(true));
        Assert.Equal("4", LevelCompleteMenu.ShareLevelNumber());
        Assert.Contains("[twitter] I earned 3 gems on floor 4 of the gauntlet!",
                        World.Output(() => GameHost.Run("send LevelCompleteMenu OnShareTwitterPressed")));
    }

    [Fact]
    public void ResultScreensOpenedWithoutABattleStillSetUp()
    {
        World.Start();
        // As after a fresh start: no battle has been played, so there is no battle manager.
        typeof(BattleManager).GetField("mInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        // With no battle manager instance, the failure menu still shows ShareSkip and the complete
        // menu still answers a tweet success without logging errors.
        Game.instance.GetComponent<MenuStack>().ShowMenu("LevelFailureMenu");
        Engine.RunFor(1);
        Assert.True(GameObject.Find("ShareSkip"));
        Game.instance.GetComponent<MenuStack>().ShowMenu("LevelCompleteMenu");
        Engine.RunFor(1);
        GameHost.Run("send Game TwitterInterfaceOnTweetSucceeded");
        Assert.Contains("Tweet Succeeded!", GameHost.Show());
        World.NoErrors();
    }

    [Fact]
    public void NextAndReplayTargetsFollowTheMode()
    {
        World.Start();
        // A won skirmish offers "New Skirmish" and the skirmish tweet key. Replay keeps randomSeed
        // unchanged and reloads Skirmish.
        World.Battle(27).LevelComplete();
        Engine.RunFor(2);
        Assert.Contains("NextLevelLabel: New Skirmish", GameHost.Show());
        Assert.Equal("[TWEET_SKIRMISH_ANDROID]", LevelCompleteMenu.TwitterKey(true));
        int seed = Game.instance.randomSeed;
        Press("LevelCompleteMenu", "OnReplayPressed");
        Assert.Equal(seed, Game.instance.randomSeed);
        Assert.Equal("Skirmish", Application.loadedLevelName);

        // A won gauntlet floor offers "Next Floor" and has no ReplayButton, and moving on raises
        // rogueFloor to 2.
        World.Battle(28).LevelComplete();
        Engine.RunFor(2);
        Assert.Contains("NextLevelLabel: Next Floor", GameHost.Show());
        Assert.False(GameObject.Find("ReplayButton"));
        Press("LevelCompleteMenu", "OnNextLevelPressed");
        Assert.Equal(2, Game.instance.rogueFloor);

        // Losing a gauntlet floor shows "Try Again" without ShareSkip, and Replay sets rogueFloor
        // back to 1.
        World.Call<object>(BattleManager.instance, "LevelFailed");
        Engine.RunFor(2);
        Assert.Contains("Label: Try Again", GameHost.Show());
        Assert.False(GameObject.Find("ShareSkip"));
        Press("LevelFailureMenu", "OnReplayPressed");
        Assert.Equal(1, Game.instance.rogueFloor);
        World.NoErrors();
    }
}
