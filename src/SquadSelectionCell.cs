/*
 * Holds a unit prefab in the available grid. Pressing it shows that unit's stats and highlights
 * it, and dragging is disabled once a drag ends.
 */
using UnityEngine;

public class SquadSelectionCell : MonoBehaviour {
	
	public GameObject unit;
	
	void OnNGUINotifyDragDropEnd () 
	{
		gameObject.GetComponent<UIDragDropItem>().enabled = false;
	}
	
	void OnPress() {
		NGUITools.FindInParents<SquadSelectionMenu>(gameObject).UpdateSelection(unit.GetComponent<Unit>(),gameObject);
	}
}
