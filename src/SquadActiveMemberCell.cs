/*
 * An active squad slot named "MemberSlotN". Start places a mirrored clone of the available-unit
 * cell for the unit at squad position N-1. Update treats a second child as a newly dropped cell,
 * keeps it, destroys the old one and stores its unitId in GameData.
 */
using UnityEngine;

public class SquadActiveMemberCell : MonoBehaviour {

	
	// Use this for initialization
	void Start () {
		GameData gameData = Game.instance.GetComponent<GameData>();
		SquadSelectionMenu slider = NGUITools.FindInParents<SquadSelectionMenu>(gameObject);
		
		// "MemberSlot3" gives 2. A name without a trailing integer throws.
		int unitNum = int.Parse(gameObject.name.Replace("MemberSlot",string.Empty)) - 1;
		Unit activeUnit = gameData.UnitAtSquadPosition(unitNum);
		GameObject template = slider.AvailableUnitTemplateWithUnit(activeUnit);
		
		GameObject clone = NGUITools.AddChild(gameObject,template.gameObject);
		// A negative x scale mirrors the clone horizontally.
		clone.transform.localScale = new Vector3(-1f,1f,1f);
	}
	
	// Update is called once per frame
	void Update () {
		
		// Destroy is deferred to the end of the frame, so from the next frame the new cell is
		// child 0.
		if (transform.childCount > 1) {
			Unit unit = transform.GetChild(1).GetComponent<SquadSelectionCell>().unit.GetComponent<Unit>(); 
			transform.GetChild(1).localPosition = Vector3.zero;
			Destroy(transform.GetChild(0).gameObject);
			int unitNum = int.Parse(gameObject.name.Replace("MemberSlot",string.Empty)) - 1;
			Game.instance.GetComponent<GameData>().SetUnit(unitNum,unit.unitId);
		}
	}
	
	
	void OnPress() {
		Unit unit = transform.GetChild(0).GetComponent<SquadSelectionCell>().unit.GetComponent<Unit>();
		NGUITools.FindInParents<SquadSelectionMenu>(gameObject).UpdateSelection(unit,transform.GetChild(0).gameObject);

	}
	
	/// <summary>
	/// Matches by name and returns 0 when nothing matches, the same result as a match at index 0.
	/// </summary>
	private int IndexOfUnitInGameData(Unit unit)
	{
		GameData gameData = Game.instance.GetComponent<GameData>();
		for (int i=0;i<gameData.units.Length;++i) {
			if (gameData.units[i].name.Equals(unit.name)) {
				return i;
			}
		}
		return 0;
	}
}
