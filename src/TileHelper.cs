using UnityEngine;

/// <summary>
/// Sizes and distances on the tile grid.
/// </summary>
public static class TileHelper
{
    public const float tileSize = 64;

    /// <summary>
    /// Whole tiles along x plus whole tiles along y.
    /// </summary>
    public static int TileDistanceUsingStraightLines(Vector3 a, Vector3 b)
    {
        return Mathf.RoundToInt(Mathf.Abs(a.x - b.x) / tileSize) + Mathf.RoundToInt(Mathf.Abs(a.y - b.y) / tileSize);
    }
}
