/*
 * Drives one button on the level-select screen: it maps the stored level index to an action and to
 * the icon or gem display shown on the button. Indices 27, 28 and 30 are special cells; 27 and 28
 * open dialogs before entering a battle, and 30 toggles hard mode instead of playing. Every frame
 * the cell also dims or lights the hard-mode icon to follow the current setting.
 */
using UnityEngine;

public class LevelSelectCell : MonoBehaviour {
	public UILabel levelLabel;
	public GameObject gem1Container;
	public GameObject gem2Container;
	public GameObject gem3Container;
	public Sprite hardSprite;
	public GameObject skirmishIcon;
	public GameObject rogueIcon;
	public GameObject hardIcon;

	public int level {
		get; set;
	}
	
	public void OnPressed() {
		Game.instance.sawIntroForCurrentLevel = false;
		Game.instance.sawOutroForCurrentLevel = false;
		// Level 27 enters a battle only after the skirmish dialog is confirmed with its OK button.
		if (level == 27) {
			//load skirmish
			ModalDialog dialog = Game.instance.GetComponent<DialogCreator>().CreateDialog("SkirmishDialog");
			Game.instance.GetComponent<DialogQueue>().ShowDialog(dialog);
			
			dialog.buttonPressed += OnDialogButtonPressed;
		}
		else if (level == 30) {
			// Flips and saves the hard-mode flag; the per-frame Update then shows the new state on
			// the icon.
			Game.instance.GetComponent<GameData>().isHardMode = !Game.instance.GetComponent<GameData>().isHardMode;
			Game.instance.GetComponent<GameData>().Save();
			UIRoot.list[0].GetComponent<LobbyUI>().ShowHardModeLabel();
		}
		else if (level == 28 && !Game.instance.GetComponent<GameData>().gauntletDescShown) {
			Game.instance.GetComponent<GameData>().gauntletDescShown = true;
			Game.instance.GetComponent<GameData>().Save();
			ModalDialog dialog = Game.instance.GetComponent<DialogCreator>().CreateDialog("ErrorDialog", StringHelper.LocalizeWithFormat("[GAUNTLET_DESC]"));
			Game.instance.GetComponent<DialogQueue>().ShowDialog(dialog);
			
			dialog.buttonPressed += OnDialogButtonPressed;
		}
		else {
			Game.instance.EnterBattle(level);
		}
	}

	public void OnDialogButtonPressed(ModalDialog dialog, string button) {
		if (button == "button_ok") {
			Game.instance.EnterBattle(level);
		}
	}

	public void Enable() {
		GetComponent<BoxCollider>().enabled = true;
		GetComponent<UIButton>().enabled = true;
		GetComponent<UIButtonScale>().enabled = true;
	}

	public void ShowGems() {
		// Cells past 25 are hidden unless they are one of the three special indices.
		if (level > 25 && level != 27 && level != 28 && level != 30) {
			gameObject.SetActive(false);
		}
		
		if (level == 27) {
			skirmishIcon.SetActive(true);
			levelLabel.gameObject.SetActive(false);
			return;
		}
		
		if (level == 28) {
			rogueIcon.SetActive(true);
			levelLabel.gameObject.SetActive(false);
			return;
		}
		
		// No return here, so level 30 still goes on to show its gem ranks.
		if (level == 30) {
			hardIcon.SetActive(true);
			levelLabel.gameObject.SetActive(false);
		}
		
		int numGems = Game.instance.GetComponent<GameData>().LevelRank(level, false);
		int numGems2 = Game.instance.GetComponent<GameData>().LevelRank(level, true);
		// The better of the normal and hard ranks chooses the container. For example, a normal
		// rank of 3 and a hard rank of 1 select gem3Container, and only its first gem gets the
		// hard sprite.
		int ranks = Mathf.Max(numGems, numGems2);
		GameObject container = null;
		if (ranks == 1) {
			container = gem1Container;
		}
		if (ranks == 2) {
			container = gem2Container;
		}
		if (ranks == 3) {
			container = gem3Container;
		}
		
		if (container != null) {
			container.SetActive(true);
			for (int i = 0; i < numGems2; ++i) {
				GameObject obj = container.transform.GetChild(i).gameObject;
				obj.GetComponent<UI2DSprite>().sprite2D = hardSprite;
			}
		}
	}

    private void Update()
    {
        // Polled every frame so that the hard-mode toggle on cell 30 shows at once on every cell's
        // icon.
        if (Game.instance.GetComponent<GameData>().isHardMode)
        {
            hardIcon.GetComponent<UI2DSprite>().alpha = 1;
        }
        else
        {
            hardIcon.GetComponent<UI2DSprite>().alpha = 0.25f;
        }
    }
}
