using UnityEngine;

/// <summary>
/// Works out which tiles a unit can attack: the four straight lines from it, up to its range.
/// </summary>
public class AttackEvaluator
{
    static readonly Vector3[] mDirections = new Vector3[]
    {
        new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0)
    };

    /// <summary>
    /// Determines if the unit standing at from can attack the tile at to.
    /// </summary>
    public bool CanAttackPosition(AttackInfo info, Vector3 from, Vector3 to, BattleManager manager, bool stopAtUnits)
    {
        Vector3[] positions = new Vector3[4 * manager.ModifiedMaxRangeForUnit(info)];
        int count = AttackablePositions(info, from, manager, positions, stopAtUnits);
        for (int i = 0; i < count; i++)
        {
            if (TileHelper.TileDistanceUsingStraightLines(positions[i], to) == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes the attackable tiles into the buffer and returns how many were written. A line ends
    /// before a wall, an obstacle or a tile without ground; with stopAtUnits it also ends after the
    /// first tile that holds a unit.
    /// </summary>
    public int AttackablePositions(AttackInfo info, Vector3 from, BattleManager manager, Vector3[] buffer, bool stopAtUnits)
    {
        SceneQueryHelper query = manager.sceneQueryHelper;
        int range = manager.ModifiedMaxRangeForUnit(info);
        int count = 0;
        for (int d = 0; d < mDirections.Length; d++)
        {
            for (int step = 1; step <= range; step++)
            {
                Vector3 position = from + mDirections[d] * (step * TileHelper.tileSize);
                if (query.NonUnitObstacleAtPosition(position))
                {
                    break;
                }
                buffer[count++] = position;
                if (stopAtUnits && query.ObstacleAtPosition(position))
                {
                    break;
                }
            }
        }
        return count;
    }
}
