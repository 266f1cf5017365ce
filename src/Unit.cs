using UnityEngine;

/// <summary>
/// A unit on the battle grid. Its side follows from its name, by the same prefixes that the scene
/// queries use: "Unit" for the player's side, "Enemy" for the computer's.
/// </summary>
public class Unit : MonoBehaviour
{
    /// <summary>
    /// Unit ids that the code names by type.
    /// </summary>
    public enum types
    {
        Ballistae = 16
    };

    public int health = 100;
    public int maxHealth = 100;
    public int actionPoints = 2;
    public int speed = 3;
    public int unitId;

    // The squad slot the unit was spawned into; rogue data is written by it.
    public int squadIndex;

    public string friendlyName;
    public string description;

    // Helper values for the computer's turn.
    public bool aiWasUsedPreviously;
    public int aiAge;
    public Unit previousTarget;

    public AttackInfo attackInfo
    {
        get { return GetComponent<AttackInfo>(); }
    }

    public AttackEffectData attackEffectData
    {
        get { return GetComponent<AttackEffectData>(); }
    }

    /// <summary>
    /// 1 for a player unit, 2 for a computer unit, 0 for anything else.
    /// </summary>
    public int sideCode
    {
        get { return SideCode(); }
    }

    public int SideCode()
    {
        if (name.StartsWith("Unit"))
        {
            return 1;
        }
        if (name.StartsWith("Enemy"))
        {
            return 2;
        }
        return 0;
    }
}
