using UnityEngine;

public static class VectorHelper
{
    /// <summary>
    /// The distance between the points with z left out.
    /// </summary>
    public static float DistanceWithoutZ(Vector3 a, Vector3 b)
    {
        Vector3 offset = a - b;
        offset.z = 0;
        return offset.magnitude;
    }
}
