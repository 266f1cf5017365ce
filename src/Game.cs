using UnityEngine;

/// <summary>
/// The one game object that lives across scenes; its components hold the game-wide services.
/// </summary>
public class Game : MonoBehaviour
{
    static Game mInstance;

    // Whether the current level's cinematics were already seen, so replays skip them.
    public bool sawIntroForCurrentLevel;
    public bool sawOutroForCurrentLevel;

    // State of the gauntlet run, carried from floor to floor by squad slot.
    public bool rogueMode;
    public int rogueFloor;
    public int[] rogueHealths = new int[5];
    public int[] rogueAttackModifiers = new int[5];

    // The seed the random battle is generated from.
    public int randomSeed;

    public static Game instance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// The skirmish difficulty that the skirmish dialog saved, 2 when none was saved.
    /// </summary>
    public int skirmishDifficulty
    {
        get { return PlayerPrefs.GetInt("skirmish_difficulty", 2); }
    }

    void Awake()
    {
        mInstance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Asks the device whether it is playing music of its own; nothing does here.
    /// </summary>
    public static bool IsExternalMusicPlaying()
    {
        return false;
    }

    public void ShowError(string text)
    {
        ModalDialog dialog = GetComponent<DialogCreator>().CreateDialog("ErrorDialog", text);
        GetComponent<DialogQueue>().ShowDialog(dialog);
    }

    /// <summary>
    /// Shows an interstitial ad, unless ads were bought away.
    /// </summary>
    public void ForceAd()
    {
        if (PlayerPrefs.GetInt("no_ads", 0) != 1)
        {
            GetComponent<AdHelper>().ShowInterstitial();
        }
    }

    /// <summary>
    /// Starts a battle: 27 a new skirmish, 31 the same skirmish again, 28 a new gauntlet, 32 the
    /// gauntlet's next floor, any other number that campaign level.
    /// </summary>
    public void EnterBattle(int level)
    {
        GameData data = GetComponent<GameData>();
        data.updateBattlesBegan++;
        data.Save();

        string scene = "Skirmish";
        if (level == 27)
        {
            rogueMode = false;
            rogueFloor = 0;
            randomSeed = NewSeed();
        }
        else if (level == 31)
        {
            rogueMode = false;
            rogueFloor = 0;
        }
        else if (level == 28)
        {
            rogueMode = true;
            rogueFloor = 1;
            for (int i = 0; i < 5; i++)
            {
                rogueHealths[i] = data.UnitAtSquadPosition(i).maxHealth;
                rogueAttackModifiers[i] = 0;
            }
            randomSeed = NewSeed();
        }
        else if (level == 32)
        {
            rogueFloor++;
            randomSeed = NewSeed();
        }
        else
        {
            rogueMode = false;
            scene = "Battle" + level;
        }

        GetComponent<SceneTransitioner>().Transition(scene);
    }

    int NewSeed()
    {
        return Random.Range(0, int.MaxValue);
    }
}
