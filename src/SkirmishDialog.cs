/*
 * Keeps a skirmish difficulty from 1 to 6 in PlayerPrefs under "skirmish_difficulty". It shows the
 * value as six buttons with the first N opaque and a localized label, and saves it on every touch
 * and on OK.
 */
using UnityEngine;

public class SkirmishDialog : MonoBehaviour {
	/// <summary>
	/// Start always overwrites this: it uses the saved value, or 2 when no key exists.
	/// </summary>
	private int mDifficulty = 1;
	
	// Use this for initialization
	void Start () {
		ReadSavedDifficulty();
		RecolorButtons();
		UpdateDifficultyLabel();
		// Subscribing after the display is drawn pairs with the unsubscribe in OnDestroy.
		GetComponent<ModalDialog>().buttonPressed += OnDialogButtonPressed;
	}

	void OnDestroy() {
		GetComponent<ModalDialog>().buttonPressed -= OnDialogButtonPressed;
	}
	
	
	private void OnDialogButtonPressed(ModalDialog dialog, string button) {
		if (button == "button_ok") {
			SaveDifficulty();
		}
	}
	
	
	void ReadSavedDifficulty() {
		
		if (PlayerPrefs.HasKey("skirmish_difficulty")) {
			mDifficulty = PlayerPrefs.GetInt("skirmish_difficulty");
		} else {
			
			mDifficulty = 2;
		}
	}
	
	void SaveDifficulty() {
		PlayerPrefs.SetInt ("skirmish_difficulty", mDifficulty);
		PlayerPrefs.Save();
	}
	
	void RecolorButtons() {
		Transform buttonArray = transform.FindChild("DifficultyButtons");
		// Needs at least six children. For difficulty 3, buttons 0 to 2 get alpha 1 and buttons 3
		// to 5 get 0.25.
		for (int i=0;i<6;i++) {
			Transform button = buttonArray.GetChild(i);
			if (i < mDifficulty) {
				button.GetComponent<UI2DSprite>().alpha = 1;
			} else {
				button.GetComponent<UI2DSprite>().alpha = .25f;
			}
		}
	}
	
	void UpdateDifficultyLabel() {
		UILabel label = transform.FindChild("LabelDifficulty").GetComponent<UILabel>();
		// For example, difficulty 4 looks up "[SKIRMISH_4]".
		string key = "[SKIRMISH_" + mDifficulty + "]";
		label.text = StringHelper.LocalizeWithFormat(key);
	}
	
	public void UpdateDifficultyBasedOnTouch(Transform gem) {
		// A transform that is not one of the first six buttons resets the difficulty to 1.
		int newDifficulty = 1;
		
		Transform buttonArray = transform.FindChild("DifficultyButtons");
		for (int i=0;i<6;i++) {
			if (gem == buttonArray.GetChild(i)) {
				newDifficulty = i + 1;
				break;
			}
		}
		mDifficulty = newDifficulty;
		RecolorButtons();
		UpdateDifficultyLabel();
		SaveDifficulty();
	}
}
