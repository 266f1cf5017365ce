/*
 * Runs the squad screen. Start shows the first available unit's stats and then disables locked
 * cells. Presses route through UpdateSelection to refresh the stats popup and move a single
 * highlight. Close and Back both save GameData before navigating and then log a "squad_changed"
 * event.
 */
using UnityEngine;

public class SquadSelectionMenu : MonoBehaviour {

	public UnitStatsPopup unitStatsPopup;
	public UIGrid activeUnitGrid;
	public UIGrid availableUnitGrid;
	public Sprite lockedUnitSprite;
	public GameObject backButton;
	public GameObject closeButton;
	public void HideCloseButton() {
		closeButton.SetActive(false);	
	}
	
	public void OnClosePressed() {
		GameData data = Game.instance.GetComponent<GameData>();
		data.Save();
		Game.instance.GetComponent<MenuStack>().CloseAllMenus();	
		Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("squad_changed");	
	}
	
	public void OnBackPressed() {
		GameData data = Game.instance.GetComponent<GameData>();
		data.Save();
		Game.instance.GetComponent<MenuStack>().GoBack();	
		Game.instance.GetComponent<EMStandardFlurryEventSender>().LogStandardFlurryEvent("squad_changed");	
	}
	

	
	// Use this for initialization
	void Start () {
		// Assumes the grid has a child, and uses the first cell even if it is locked, since
		// locking is applied afterward.
		SquadSelectionCell firstAvailableUnitCell = availableUnitGrid.transform.GetChild(0).GetComponent<SquadSelectionCell>();
		Unit unit = firstAvailableUnitCell.unit.GetComponent<Unit>();
		unitStatsPopup.Populate(unit,null);
		RemoveLockedUnits();
		gameObject.name = "SquadSelectionMenu";
	}
	
	private void RemoveLockedUnits()
	{
		GameData gameData = Game.instance.GetComponent<GameData>();
		
		SquadSelectionCell[] cells = availableUnitGrid.GetComponentsInChildren<SquadSelectionCell>();
		
		foreach (SquadSelectionCell cell in cells) {
			// Locked cells stay in the grid with the locked sprite and scale one, but with the
			// collider off they cannot be pressed.
			if (!gameData.IsUnitUnlocked(cell.unit.GetComponent<Unit>())) {
				cell.GetComponent<UI2DSprite>().sprite2D = lockedUnitSprite;
				cell.GetComponent<BoxCollider>().enabled = false;
				cell.transform.localScale = Vector3.one;
			}
		}
		// The short delay makes the grid reposition on a later frame, after the changes above.
		availableUnitGrid.Invoke("Reposition",.01f);
	}
	
	public void UpdateSelection(Unit unit,GameObject cell) {
		unitStatsPopup.Populate(unit,null);
		Highlight(cell);
	}
	
	
	
	public GameObject highlightPrefab;
	
	
	GameObject mHighlight;
	/// <summary>
	/// Only one highlight exists at a time, because the previous one is destroyed first. It is
	/// parented three levels above the cell, then placed at the cell's world position at depth 2.
	/// </summary>
	public void Highlight(GameObject unit)
	{
		if (mHighlight != null) {
			Destroy(mHighlight);	
		}
		mHighlight = (GameObject)Instantiate(highlightPrefab);
		mHighlight.transform.parent = unit.transform.parent.parent.parent;
		mHighlight.transform.position = unit.transform.position;
		mHighlight.layer = LayerMask.NameToLayer("UI");
		mHighlight.GetComponent<UISprite>().depth = 2;
		mHighlight.transform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// Matches cells by unitId and returns null when none matches.
	/// </summary>
	public GameObject AvailableUnitTemplateWithUnit(Unit unit)
	{		
		for (int i=0;i<availableUnitGrid.transform.childCount;++i) {
			SquadSelectionCell available = availableUnitGrid.transform.GetChild(i).GetComponent<SquadSelectionCell>();
			if (available.unit.GetComponent<Unit>().unitId == unit.unitId) {
				return available.gameObject;
			}
		}
		return null;
	}
}
