// Test helpers: a fresh game through the host's own start, and battles entered as the game does.
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class World
{
    /// <summary>A new game in the lobby, with nothing saved but, if asked, the finished tutorial.</summary>
    public static void Start(bool tutorialComplete = false)
    {
        PlayerPrefs.DeleteAll();
        if (tutorialComplete)
        {
            PlayerPrefs.SetInt("tutorial_complete", 1);
        }
        Random.seed = 7;
        GameHost.Boot();
    }

    /// <summary>The host started again: the save is read back from its file.</summary>
    public static void Restart()
    {
        typeof(PlayerPrefs).GetField("sValues", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        GameHost.Boot();
    }

    public static GameData data
    {
        get { return Game.instance.GetComponent<GameData>(); }
    }

    /// <summary>Enters the battle as a cell of the lobby would, and waits for the player's turn.</summary>
    public static BattleManager Battle(int level, bool tutorialComplete = true)
    {
        data.tutorialComplete = tutorialComplete;
        Game.instance.EnterBattle(level);
        Engine.RunFor(3);
        return BattleManager.instance;
    }

    public static Unit UnitAt(int x, int y)
    {
        return BattleManager.instance.sceneQueryHelper.UnitAtPosition(new Vector3(x * TileHelper.tileSize, y * TileHelper.tileSize, 0));
    }

    /// <summary>A copy of a unit prefab on the battle's tile, named as the rules read it.</summary>
    public static Unit Spawn(Unit prefab, int x, int y, string name)
    {
        GameObject unit = (GameObject)Object.Instantiate(prefab.gameObject);
        unit.name = name;
        unit.transform.parent = BattleManager.instance.sceneQueryHelper.unitContainer;
        unit.transform.position = new Vector3(x * TileHelper.tileSize, y * TileHelper.tileSize, 0);
        return unit.GetComponent<Unit>();
    }

    public static Unit Named(string name)
    {
        return GameObject.Find(name).GetComponent<Unit>();
    }

    /// <summary>A private field of the object, for state the game keeps to itself.</summary>
    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>Calls a private method of the object.</summary>
    public static T Call<T>(object target, string name, params object[] args)
    {
        return (T)target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    /// <summary>What the game prints while the action runs.</summary>
    public static string Output(System.Action run)
    {
        System.IO.StringWriter output = new System.IO.StringWriter();
        System.IO.TextWriter console = System.Console.Out;
        System.Console.SetOut(output);
        try
        {
            run();
        }
        finally
        {
            System.Console.SetOut(console);
        }
        return output.ToString();
    }

    public static void NoErrors()
    {
        Assert.Empty(Engine.errors);
    }
}
