using UnityEngine;

/// <summary>
/// How a unit's attack looks: the projectile and how long it flies.
/// </summary>
public class AttackEffectData : MonoBehaviour
{
    // One projectile for every unit hit, instead of one for the target alone.
    public bool projectileForEachUnitHit;

    public Sprite projectileSprite;
    public float flightTime = 0.3f;
}
