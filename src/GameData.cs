using UnityEngine;

/// <summary>
/// The player's progress, kept in PlayerPrefs: the squad, unlocked units, the best rank of each
/// level per difficulty, achievements and settings. Save writes it to disk.
/// </summary>
public class GameData : MonoBehaviour
{
    // Raised when an update changes what is saved; an update asks for a rating once more.
    const int mDataVersion = 1;

    // The unit prefabs, indexed by unitId.
    public Unit[] units;

    void Awake()
    {
        if (PlayerPrefs.HasKey("data_version") && PlayerPrefs.GetInt("data_version") != mDataVersion)
        {
            updateRateRequestShown = false;
            updateBattlesBegan = 0;
        }
        PlayerPrefs.SetInt("data_version", mDataVersion);
    }

    public bool isHardMode
    {
        get { return GetFlag("hard_mode", false); }
        set { SetFlag("hard_mode", value); }
    }

    /// <summary>
    /// Saved as soon as it is set.
    /// </summary>
    public bool tutorialComplete
    {
        get { return GetFlag("tutorial_complete", false); }
        set
        {
            SetFlag("tutorial_complete", value);
            Save();
        }
    }

    public bool sfxEnabled
    {
        get { return GetFlag("sfx_enabled", true); }
        set { SetFlag("sfx_enabled", value); }
    }

    public bool musicEnabled
    {
        get { return GetFlag("music_enabled", true); }
        set { SetFlag("music_enabled", value); }
    }

    public bool rateRequestShown
    {
        get { return GetFlag("rate_request_shown", false); }
        set { SetFlag("rate_request_shown", value); }
    }

    public bool updateRateRequestShown
    {
        get { return GetFlag("update_rate_request_shown", false); }
        set { SetFlag("update_rate_request_shown", value); }
    }

    public bool gauntletDescShown
    {
        get { return GetFlag("gauntlet_desc_shown", false); }
        set { SetFlag("gauntlet_desc_shown", value); }
    }

    public int updateBattlesBegan
    {
        get { return PlayerPrefs.GetInt("update_battles_began", 0); }
        set { PlayerPrefs.SetInt("update_battles_began", value); }
    }

    /// <summary>
    /// A new game's squad is the first five units.
    /// </summary>
    public int UnitIDAtSquadPosition(int position)
    {
        return PlayerPrefs.GetInt("squad_" + position, position);
    }

    public Unit UnitAtSquadPosition(int position)
    {
        return units[UnitIDAtSquadPosition(position)];
    }

    public void SetUnit(int position, int unitId)
    {
        PlayerPrefs.SetInt("squad_" + position, unitId);
    }

    /// <summary>
    /// The first five units are unlocked from the start.
    /// </summary>
    public bool IsUnitUnlocked(int unitId)
    {
        return unitId < 5 || GetFlag("unit_unlocked_" + unitId, false);
    }

    public bool IsUnitUnlocked(Unit unit)
    {
        return IsUnitUnlocked(unit.unitId);
    }

    public bool IsUnitUnlocked(Unit.types type)
    {
        return IsUnitUnlocked((int)type);
    }

    public void UnlockUnit(Unit unit)
    {
        SetFlag("unit_unlocked_" + unit.unitId, true);
        Save();
    }

    public int NumUnlockedUnits()
    {
        int count = 0;
        for (int i = 0; i < units.Length; i++)
        {
            if (IsUnitUnlocked(i))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The best rank reached on the level at that difficulty, 0 when it was never beaten.
    /// </summary>
    public int LevelRank(int level, bool hardMode)
    {
        return PlayerPrefs.GetInt(RankKey(level, hardMode), 0);
    }

    /// <summary>
    /// Whether the level was beaten, or skipped, at either difficulty.
    /// </summary>
    public bool LevelBeaten(int level)
    {
        return PlayerPrefs.HasKey(RankKey(level, false)) || PlayerPrefs.HasKey(RankKey(level, true));
    }

    /// <summary>
    /// Keeps the better of the saved rank and this one, and saves.
    /// </summary>
    public void RegisterLevelComplete(int level, int rank, bool hardMode)
    {
        string key = RankKey(level, hardMode);
        if (!PlayerPrefs.HasKey(key) || PlayerPrefs.GetInt(key) < rank)
        {
            PlayerPrefs.SetInt(key, rank);
        }
        Save();
    }

    public void UnlockAchievement(AchievementInfo.Achievement achievement)
    {
        string key = "achievement_" + achievement;
        if (!GetFlag(key, false))
        {
            SetFlag(key, true);
            Debug.Log("Achievement unlocked: " + achievement);
            Save();
        }
    }

    public void Save()
    {
        PlayerPrefs.Save();
    }

    string RankKey(int level, bool hardMode)
    {
        return "level_rank_" + level + (hardMode ? "_hard" : string.Empty);
    }

    bool GetFlag(string key, bool defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    void SetFlag(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
