/*
 * Passes a click on this gem, together with the gem itself, to the SkirmishDialog on its
 * grandparent.
 */
using UnityEngine;

public class SkirmishDifficultyGem : MonoBehaviour {
	
	void OnClick() {
		transform.parent.parent.GetComponent<SkirmishDialog>().UpdateDifficultyBasedOnTouch(transform);
	}
}
