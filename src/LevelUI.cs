using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's screen overlay: the turn banner, cinematic chats, tutorial hints, the unit stats
/// popup, health bars and the end turn button.
/// </summary>
public class LevelUI : MonoBehaviour
{
    public delegate void TurnSwitchFinished();
    public delegate void CinematicChatFinished();

    public event TurnSwitchFinished turnSwitchFinished;
    public event CinematicChatFinished cinematicChatFinished;

    static LevelUI mInstance;

    public GameObject turnSwitchContainer;
    public UILabel turnSwitchLabel;
    public GameObject chatContainer;
    public UILabel chatLabel;
    public UILabel tutorialLabel;
    public GameObject tutorialArrow;
    public UnitStatsPopup unitStatsPopup;
    public GameObject healthBarPrefab;

    // Seconds the turn banner stays up.
    public float turnSwitchTime = 1.5f;

    // The width of a full health bar.
    const int mHealthBarWidth = 48;

    float mTurnSwitchTimer;
    string mChatPrefix;
    int mChatLine;
    Dictionary<Unit, UISprite> mHealthBars = new Dictionary<Unit, UISprite>();

    public static LevelUI instance
    {
        get { return mInstance; }
    }

    void Awake()
    {
        mInstance = this;
    }

    /// <summary>
    /// Shows whose turn it is (0 the player's, 1 the computer's) for a moment, then reports that
    /// the banner is done.
    /// </summary>
    public void ShowTurnSwitch(int side)
    {
        turnSwitchLabel.text = side == 0 ? "Your Turn" : "Enemy Turn";
        turnSwitchContainer.SetActive(true);
        mTurnSwitchTimer = turnSwitchTime;
    }

    void Update()
    {
        if (mTurnSwitchTimer <= 0)
        {
            return;
        }
        mTurnSwitchTimer -= Time.deltaTime;
        if (mTurnSwitchTimer <= 0)
        {
            turnSwitchContainer.SetActive(false);
            if (turnSwitchFinished != null)
            {
                turnSwitchFinished();
            }
        }
    }

    /// <summary>
    /// Shows the chat lines prefix + "1]", prefix + "2]", … while they have texts, one per tap on
    /// the chat, then reports that the chat is done.
    /// </summary>
    public void ShowChat(string prefix)
    {
        mChatPrefix = prefix;
        mChatLine = 0;
        chatContainer.SetActive(true);
        OnChatPressed();
    }

    /// <summary>
    /// Called by a tap on the chat: moves on to the next line.
    /// </summary>
    public void OnChatPressed()
    {
        mChatLine++;
        string key = mChatPrefix + mChatLine + "]";
        string text = StringHelper.LocalizeWithFormat(key);
        if (text != key)
        {
            chatLabel.text = text;
            return;
        }
        chatContainer.SetActive(false);
        if (cinematicChatFinished != null)
        {
            cinematicChatFinished();
        }
    }

    public void ShowTutorialText(string key)
    {
        tutorialLabel.text = StringHelper.LocalizeWithFormat(key);
        tutorialLabel.gameObject.SetActive(true);
    }

    public void HideTutorialText()
    {
        tutorialLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Points the arrow at the position in the battle.
    /// </summary>
    public void ShowTutorialArrow(Vector3 position)
    {
        tutorialArrow.transform.position = UIPosition(position);
        tutorialArrow.SetActive(true);
    }

    public void HideTutorialArrow()
    {
        tutorialArrow.SetActive(false);
    }

    public bool IsUnitStatPopupVisible()
    {
        return unitStatsPopup.gameObject.activeSelf;
    }

    /// <summary>
    /// Has the stats popup show the selected unit.
    /// </summary>
    public void UpdateUnitStats()
    {
        unitStatsPopup.Populate(BattleManager.instance.selectedUnit, null);
    }

    public void ForceUnitStatsInvisible()
    {
        unitStatsPopup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called by the stats button: shows the selected unit's stats, or hides them.
    /// </summary>
    public void OnStatsPressed()
    {
        if (IsUnitStatPopupVisible())
        {
            ForceUnitStatsInvisible();
        }
        else if (BattleManager.instance.selectedUnit != null)
        {
            unitStatsPopup.gameObject.SetActive(true);
            UpdateUnitStats();
        }
    }

    /// <summary>
    /// Called by the end turn button.
    /// </summary>
    public void OnEndTurnPressed()
    {
        BattleManager.instance.EndPlayerTurn();
    }

    /// <summary>
    /// Called by the squad button: shows the squad menu; a changed squad restarts the battle.
    /// </summary>
    public void OnSquadPressed()
    {
        Game.instance.GetComponent<MenuStack>().ShowMenu("SquadSelectionMenu");
    }

    /// <summary>
    /// Gives the unit a health bar if it has none, and brings the bar up to date.
    /// </summary>
    public void UpdateHealthBarForUnit(Unit unit)
    {
        if (!mHealthBars.ContainsKey(unit))
        {
            mHealthBars[unit] = NGUITools.AddChild(gameObject, healthBarPrefab).GetComponent<UISprite>();
        }
        RefreshHealthBar(unit, mHealthBars[unit]);
    }

    /// <summary>
    /// Health bars follow their units' position and health; a dead unit's bar goes.
    /// </summary>
    void LateUpdate()
    {
        foreach (Unit unit in new List<Unit>(mHealthBars.Keys))
        {
            UISprite bar = mHealthBars[unit];
            if (unit == null || !unit.gameObject.activeInHierarchy)
            {
                mHealthBars.Remove(unit);
                Destroy(bar.gameObject);
                continue;
            }
            RefreshHealthBar(unit, bar);
        }
    }

    void RefreshHealthBar(Unit unit, UISprite bar)
    {
        bar.width = mHealthBarWidth * unit.health / unit.maxHealth;
        bar.transform.position = UIPosition(unit.transform.position + new Vector3(0, TileHelper.tileSize / 2, 0));
    }

    /// <summary>
    /// Where a position in the battle shows on the UI.
    /// </summary>
    Vector3 UIPosition(Vector3 battlePosition)
    {
        Vector3 uiPosition = UICamera.mainCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(battlePosition));
        uiPosition.z = 0;
        return uiPosition;
    }
}
