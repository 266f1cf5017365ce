/*
 * Wraps a battle scene root and caches its Units, Walls, Obstacles, Ground and BattleUI children
 * by name at construction. Position queries scan one container's children for an active entity
 * whose tile square contains the point. Obstacle and movement checks combine several containers,
 * treating a spot with no ground tile as blocked. The unit listing helpers filter the Units
 * children by active state and name prefix.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneQueryHelper  {
	
	private Transform mRoot;
	private Transform mUnitContainer;
	private Transform mWallContainer;
	private Transform mObstacleContainer;
	private Transform mGroundContainer;
	private Transform mBattleUIContainer;
	
	/// <summary>
	/// FindChild gives null for a missing child, so any later query against that container throws
	/// when it reads childCount.
	/// </summary>
	public SceneQueryHelper(Transform root)
	{
		mRoot = root;
		mUnitContainer = root.FindChild("Units");
		mWallContainer = root.FindChild("Walls");
		mObstacleContainer = root.FindChild("Obstacles");
		mGroundContainer = root.FindChild("Ground");
		mBattleUIContainer = root.FindChild("BattleUI");
	}
	public Transform root {
		get {
			return mRoot;
		}
	}
	
	public Transform unitContainer {
		get {
			return mUnitContainer;
		}
	}
	
	public Transform wallContainer {
		get {
			return mWallContainer;
		}
	}
	
	public Transform obstacleContainer {
		get {
			return mObstacleContainer;
		}
	}
	
	public Transform groundContainer {
		get {
			return mGroundContainer;
		}
	}
	
	public Transform battleUIContainer {
		get {
			return mBattleUIContainer;
		}
	}
	
	public Unit UnitAtPosition(Vector3 position)
	{
		Transform unit = EntityAtPosition(position, mUnitContainer);
		if (unit != null) {
			return unit.GetComponent<Unit>();
		}
		return null;
	}	
	
	/// <summary>
	/// Scans children in order and returns the first hit. The test is a tileSize square centred on
	/// the entity, edges included, using x and y only. With tileSize 1 and an entity at (2,3), the
	/// point (2.5,3.5) matches, so on a shared tile edge the earlier child wins.
	/// </summary>
	public Transform EntityAtPosition(Vector3 position, Transform container)
	{
		for (int i=0;i<container.childCount;++i) {
			Transform entity = container.GetChild(i);
			if (entity.gameObject.activeInHierarchy == false) {
				continue;
			}
			Vector3 entityPosition = entity.transform.position;
			float tileSize = TileHelper.tileSize;
			float halfTileSize = tileSize / 2.0f;
			if (position.x >= entityPosition.x - halfTileSize
			    && position.y >= entityPosition.y - halfTileSize
			    && position.x <= entityPosition.x + halfTileSize
			    && position.y <= entityPosition.y + halfTileSize) {
				return entity.transform;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Units are ignored here. A point is blocked by a wall, by an Obstacles entry, or by having no
	/// ground tile under it.
	/// </summary>
	public bool NonUnitObstacleAtPosition(Vector3 position)
	{
		bool wallObstacle = EntityAtPosition(position, mWallContainer) != null;
		bool lavaObstacle = EntityAtPosition(position, mObstacleContainer) != null;
		bool undefinedTile = EntityAtPosition(position, mGroundContainer) == null;
		return wallObstacle || lavaObstacle || undefinedTile;
	}
	
	/// <summary>
	/// Any unit blocks the point, whatever its side.
	/// </summary>
	public bool ObstacleAtPosition(Vector3 position)
	{
		bool unitObstacle = EntityAtPosition(position, mUnitContainer) != null;
		bool wallObstacle = EntityAtPosition(position, mWallContainer) != null;
		bool lavaObstacle = EntityAtPosition(position, mObstacleContainer) != null;
		bool undefinedTile = EntityAtPosition(position, mGroundContainer) == null;
		return unitObstacle || wallObstacle || lavaObstacle || undefinedTile;
	}	
	
	/// <summary>
	/// Requires ground and no Obstacles entry; the Walls container is not consulted. Each Transform
	/// converts to bool through Unity's object truth test. An occupying unit allows the move only
	/// when its SideCode equals unitSide.
	/// </summary>
	public bool CanMoveToPosition(Vector3 position, int unitSide)
	{
		bool onGroundTile = EntityAtPosition(position, mGroundContainer);
		if (onGroundTile == false) {
			return false;
		}

		bool isObstacle = EntityAtPosition(position, mObstacleContainer);
		if (isObstacle == true) {
			return false;
		}

		Transform unit = EntityAtPosition(position, mUnitContainer);
		if (unit == null) {
			return true;
		}
		
		return unit.GetComponent<Unit>().SideCode() == unitSide;
	}
	
	
	/// <summary>
	/// Filters on activeSelf, unlike the activeInHierarchy test in EntityAtPosition. StartsWith is
	/// case-sensitive, and an empty prefix counts every active unit.
	/// </summary>
	public int NumUnitsWithPrefix(string prefix)
	{
		int units = 0;
		for (int i=0;i<mUnitContainer.childCount;++i)
		{
			if (mUnitContainer.GetChild(i).gameObject.activeSelf == false) {
				continue;
			}
			
			if (mUnitContainer.GetChild(i).name.StartsWith(prefix)) {
				units++; 
			}
		}
		return units;
	}
	
	/// <summary>
	/// A matching child without a Unit component adds a null entry.
	/// </summary>
	public List<Unit> UnitsWithPrefix(string prefix)
	{
		List<Unit> units = new List<Unit>();
		for (int i=0;i<mUnitContainer.childCount;++i)
		{
			if (mUnitContainer.GetChild(i).gameObject.activeSelf == false) {
				continue;
			}
			
			if (mUnitContainer.GetChild(i).name.StartsWith(prefix)) {
				units.Add(mUnitContainer.GetChild(i).GetComponent<Unit>());
			}
		}
		return units;
	}	
	
	/// <summary>
	/// Transform lookup by name also finds inactive children, so this can report units the other
	/// helpers skip.
	/// </summary>
	public bool UnitExistsWithName(string name)
	{
		return mUnitContainer.FindChild(name) != null;
	}
	
	public List<Unit> Units()
	{
		List<Unit> units = new List<Unit>();
		for (int i=0;i<mUnitContainer.childCount;++i)
		{
			if (mUnitContainer.GetChild(i).gameObject.activeSelf == false) {
				continue;
			}
			
			units.Add(mUnitContainer.GetChild(i).GetComponent<Unit>());
		}
		return units;		
	}
}
