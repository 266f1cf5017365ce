using UnityEngine;

/// <summary>
/// How hard and how far a unit hits.
/// </summary>
public class AttackInfo : MonoBehaviour
{
    public int power = 20;

    // Damage is divided by this once per tile beyond the first.
    public int powerDistanceScale = 1;

    public int maxRange = 1;

    // Tiles around the centre of the hit that are hit as well.
    public int damageSize;

    public bool friendlyFire;
    public bool damageCenteredOnUnit;

    public Unit unit
    {
        get { return GetComponent<Unit>(); }
    }
}
