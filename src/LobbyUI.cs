using UnityEngine;

/// <summary>
/// The level select screen: numbers its cells 1, 2, … in order, shows their gems and lets the
/// playable ones be pressed. Skirmish and gauntlet open once the tutorial is complete.
/// </summary>
public class LobbyUI : MonoBehaviour
{
    public GameObject hardModeLabel;

    void Start()
    {
        GameData data = Game.instance.GetComponent<GameData>();
        LevelSelectCell[] cells = GetComponentsInChildren<LevelSelectCell>();
        for (int i = 0; i < cells.Length; i++)
        {
            LevelSelectCell cell = cells[i];
            cell.level = i + 1;
            cell.ShowGems();

            bool special = cell.level == 30 || ((cell.level == 27 || cell.level == 28) && data.tutorialComplete);
            if (cell.level == 1 || special || data.LevelBeaten(cell.level - 1))
            {
                cell.Enable();
            }
        }
        ShowHardModeLabel();
    }

    /// <summary>
    /// Shows the hard mode label while hard mode is on.
    /// </summary>
    public void ShowHardModeLabel()
    {
        hardModeLabel.SetActive(Game.instance.GetComponent<GameData>().isHardMode);
    }
}
