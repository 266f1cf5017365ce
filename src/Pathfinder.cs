/*
 * Finds the tiles a unit can reach within a step budget, using a breadth-first search over four
 * grid neighbours. FindAllMoveableSpaces starts from the source tile and expands each node left,
 * right, up and down by TileHelper.tileSize. It asks the manager's sceneQueryHelper whether each
 * neighbour can be entered by the unit's side. Each node records its predecessor and step count,
 * so a route can be traced back. Reached tiles holding a unit are removed before returning.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pathfinder
{
    public class PathfinderNode
    {
        public PathfinderNode previousNode { get; set; }
        public Vector3 position { get; set; }
        public int distanceFromSource { get; set; }

        public PathfinderNode()
        {

        }

        public PathfinderNode(PathfinderNode prev, Vector3 pos, int distance)
        {
            previousNode = prev;
            position = pos;
            distanceFromSource = distance;
        }
    }

    public Pathfinder()
    {
		
	}

    /// <summary>
    /// Two positions match when x and y each differ by less than 0.01, and z is ignored. This lets
    /// float drift from repeated tile-size steps still count as the same tile.
    /// </summary>
    bool PositionExistsInList(Vector3 position, List<PathfinderNode> list)
    {
		for (int i = 0; i < list.Count; i++) {
			if (Mathf.Abs(position.x - list[i].position.x) < 0.01f) {
				if (Mathf.Abs(position.y - list[i].position.y) < 0.01f) {
					return true;
				}
			}
		}
		return false;
    }

    public List<PathfinderNode> FindAllMoveableSpaces(Vector3 sourcePosition, BattleManager manager, int maxDistance, int unitSide)
    {
        List<PathfinderNode> open = new List<PathfinderNode>();
        List<PathfinderNode> closed = new List<PathfinderNode>();

        PathfinderNode source = new PathfinderNode();
        source.previousNode = null;
        source.position = sourcePosition;
        source.distanceFromSource = 0;
        open.Add(source);

        while (open.Count > 0)
        {
            // Taking from the front makes open a FIFO queue, so nodes are expanded in order of
            // step count. A tile's first recorded distance is therefore its shortest.
            PathfinderNode current = open[0];
            open.RemoveAt(0);
            closed.Add(current);

            // A node at the budget stays in the result but adds no neighbours. For example, with
            // maxDistance 2, tiles one and two steps away are returned.
            if (current.distanceFromSource == maxDistance)
            {
                continue;
            }

            Vector3 left = current.position - new Vector3(TileHelper.tileSize, 0, 0);
            Vector3 right = current.position + new Vector3(TileHelper.tileSize, 0, 0);
            Vector3 up = current.position + new Vector3(0, TileHelper.tileSize, 0);
            Vector3 down = current.position - new Vector3(0, TileHelper.tileSize, 0);

            // Skipping tiles already queued or expanded gives each tile exactly one node.
            if (manager.sceneQueryHelper.CanMoveToPosition(left, unitSide) && !PositionExistsInList(left, open) && !PositionExistsInList(left, closed))
            {
                open.Add(new PathfinderNode(current, left, current.distanceFromSource + 1));
            }
            if (manager.sceneQueryHelper.CanMoveToPosition(right, unitSide) && !PositionExistsInList(right, open) && !PositionExistsInList(right, closed))
            {
                open.Add(new PathfinderNode(current, right, current.distanceFromSource + 1));
            }
            if (manager.sceneQueryHelper.CanMoveToPosition(up, unitSide) && !PositionExistsInList(up, open) && !PositionExistsInList(up, closed))
            {
                open.Add(new PathfinderNode(current, up, current.distanceFromSource + 1));
            }
            if (manager.sceneQueryHelper.CanMoveToPosition(down, unitSide) && !PositionExistsInList(down, open) && !PositionExistsInList(down, closed))
            {
                open.Add(new PathfinderNode(current, down, current.distanceFromSource + 1));
            }
            
        }

        // This also drops the source tile whenever UnitAtPosition reports a unit there.
        closed.RemoveAll(x =>manager.sceneQueryHelper.UnitAtPosition(x.position) != null );
		
        return closed;
    }
}
