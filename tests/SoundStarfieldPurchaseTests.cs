/*
 * Checks music, sound effects, the starfield pool and the in-app purchase interface, each test
 * starting from a fresh boot through World.Start. The sound tests capture console output with
 * World.Output and search it for the lines the sound code prints. The starfield test follows the
 * pool indices of StarfieldElement children as one is released. The purchase test feeds JSON
 * messages in through GameHost.Run and inspects the objects handed to the store's events.
 */
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

public class SoundStarfieldPurchaseTests
{
    [Fact]
    public void ABattlePlaysItsMusicAndTheEffectsOfItsActions()
    {
        World.Start();
        string output = World.Output(delegate
        {
            World.Battle(4);
            // Lowering this unit to 10 health lets the attack below kill it, which the "effect
            // die" and "effect win" assertions rely on.
            World.UnitAt(4, 7).health = 10;
            GameHost.Tap(1, 7);
            GameHost.Tap(2, 7);
            // Each RunFor(1) lets the previous action finish before the next tap is handled.
            Engine.RunFor(1);
            GameHost.Tap(4, 7);
            Engine.RunFor(1);
        });
        Assert.Contains("plays Enter the Maze", output);
        Assert.Contains("effect selection", output);
        Assert.Contains("effect laser", output);
        Assert.Contains("effect die", output);
        Assert.Contains("effect win", output);

        // With effects switched off, music still plays but nothing about effects is printed, not
        // even the "not found" line for an unknown clip.
        World.data.sfxEnabled = false;
        output = World.Output(() => World.Battle(5));
        Assert.Contains("plays Dama-May", output);
        output = World.Output(delegate
        {
            GameHost.Tap(2, 4);
            Game.instance.GetComponent<SoundManager>().PlayEffect("nothing");
        });
        Assert.DoesNotContain("effect", output);
        Assert.DoesNotContain("not found", output);
    }

    [Fact]
    public void MusicFollowsTheLevelNumberAndItsSettings()
    {
        World.Start();
        Assert.Contains("plays NeoWestern", World.Output(() => World.Battle(3)));
        // Effects are on by default, so asking for an unknown clip prints a "not found" line.
        Assert.Contains("Audio clip not found: nothing", World.Output(() => Game.instance.GetComponent<SoundManager>().PlayEffect("nothing")));
        // The first AudioSource on the game object is the one carrying the music.
        AudioSource music = Game.instance.GetComponents<AudioSource>()[0];
        Assert.Equal(1, music.volume);
        World.data.musicEnabled = false;
        // The volume follows the setting only after a frame has run.
        Engine.Frame();
        Assert.Equal(0, music.volume);
    }

    [Fact]
    public void TheStarfieldKeepsAtMostItsPoolDriftingLeftAndReusesIt()
    {
        World.Start();
        World.Battle(4);
        Starfield starfield = GameObject.Find("Starfield").GetComponent<Starfield>();
        StarfieldElement[] elements = starfield.GetComponentsInChildren<StarfieldElement>();
        // The pool holds 100 elements.
        Assert.Equal(100, elements.Length);
        Vector3 before = elements[0].transform.position;
        Engine.Frame();
        // After one frame an element has either moved left or been deactivated.
        Assert.True(elements[0].transform.position.x < before.x || !elements[0].gameObject.activeSelf);
        Assert.Contains("starfield: 100 active sprites", GameHost.Show());

        StarfieldElement released = System.Array.Find(elements, e => e.poolIndex == 10);
        StarfieldElement last = System.Array.Find(elements, e => e.poolIndex == 99);
        starfield.ReleaseStarfieldElement(released);
        Assert.False(released.gameObject.activeSelf);
        // Releasing swaps pool indices: the released element takes the last index (99) and the
        // former last element takes its old index (10).
        Assert.Equal(99, released.poolIndex);
        Assert.Equal(10, last.poolIndex);
        // Twenty frames give the starfield time to reactivate the released element.
        for (int i = 0; i < 20; i++)
        {
            Engine.Frame();
        }
        Assert.True(released.gameObject.activeSelf);
        // GetComponentsInChildren skips inactive objects by default, so this counts only the
        // active elements.
        Assert.InRange(starfield.GetComponentsInChildren<StarfieldElement>().Length, 90, 100);
    }

    [Fact]
    public void PlatformAnswersBecomeProductsAndTransactionsButNothingIsPaid()
    {
        World.Start();
        EMIAPInterface store = EMIAPInterface.mainIAPInterface;
        Assert.False(store.CanMakePayments());
        Assert.Null(store.TransactionById("t1"));

        List<EMIAPProduct> products = null;
        store.productRequestFinished += delegate(List<EMIAPProduct> list) { products = list; };
        GameHost.Run("send Game EMIAPInterfaceOnProductRequestFinished [{\"productIdentifier\":\"no_ads\",\"localizedDescription\":\"No ads\",\"localizedTitle\":\"No Ads\",\"localizedPrice\":\"$1\"}]");
        Assert.Equal("no_ads", products[0].productIdentifier);
        Assert.Equal("$1", products[0].localizedPrice);

        List<EMIAPTransaction> bought = new List<EMIAPTransaction>();
        store.productPurchased += delegate(EMIAPTransaction transaction) { bought.Add(transaction); };
        GameHost.Run("send Game EMIAPInterfaceOnProductPurchased {\"productIdentifier\":\"no_ads\",\"purchased\":\"yes\"}");
        // "yes" yields true but "YES" yields false, so the check is case-sensitive. A message
        // without a transactionIdentifier leaves it null.
        GameHost.Run("send Game EMIAPInterfaceOnProductPurchased {\"transactionIdentifier\":\"t2\",\"purchased\":\"YES\"}");
        Assert.True(bought[0].purchased);
        Assert.Null(bought[0].transactionIdentifier);
        Assert.False(bought[1].purchased);
        Assert.Equal("t2", bought[1].transactionIdentifier);
        // The purchase event alone stores nothing under "no_ads", so GetInt returns its default of
        // 0.
        Assert.Equal(0, PlayerPrefs.GetInt("no_ads"));
    }
}
