using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one attack: projectiles fly from the attacker, each unit hit is reported once when its
/// projectile lands, then the effect reports that it finished and removes itself.
/// </summary>
public class AttackEffect : MonoBehaviour
{
    public delegate void AttackEffectHit(AttackEffect effect, Unit source, Unit target);
    public delegate void AttackEffectFinished(AttackEffect effect);

    public event AttackEffectHit hit;
    public event AttackEffectFinished finished;

    public AttackEffectData data;
    public Unit attacker;
    public Unit target;
    public BattleManager battleManager;

    // The units each projectile in flight will hit when it lands.
    Dictionary<UITweener, List<Unit>> mProjectiles = new Dictionary<UITweener, List<Unit>>();

    /// <summary>
    /// The target, and with an area of damage every unit within that many tiles of the centre
    /// (the attacker when damage is centred on it, else the target): the attacker's enemies and,
    /// with friendly fire, its allies; never the attacker.
    /// </summary>
    public List<Unit> UnitsHit()
    {
        List<Unit> units = new List<Unit>();
        units.Add(target);

        AttackInfo info = attacker.attackInfo;
        int damageSize = battleManager.ModifiedDamageSizeForUnit(info);
        if (damageSize > 0)
        {
            Vector3 centre = info.damageCenteredOnUnit ? attacker.transform.position : target.transform.position;
            foreach (Unit unit in battleManager.sceneQueryHelper.Units())
            {
                if (unit == attacker || units.Contains(unit))
                {
                    continue;
                }
                bool enemy = unit.SideCode() != attacker.SideCode();
                if ((enemy || info.friendlyFire) && TileHelper.TileDistanceUsingStraightLines(centre, unit.transform.position) <= damageSize)
                {
                    units.Add(unit);
                }
            }
        }
        return units;
    }

    public void Play()
    {
        List<Unit> units = UnitsHit();
        if (data.projectileForEachUnitHit)
        {
            foreach (Unit unit in units)
            {
                Launch(unit.transform.position, new List<Unit> { unit });
            }
        }
        else
        {
            Launch(target.transform.position, units);
        }
    }

    void Launch(Vector3 destination, List<Unit> units)
    {
        GameObject projectile = new GameObject("Projectile");
        projectile.AddComponent<SpriteRenderer>().sprite = data.projectileSprite;
        projectile.transform.position = attacker.transform.position;

        TweenPosition flight = TweenPosition.Begin(projectile, data.flightTime, destination, true);
        flight.eventReceiver = gameObject;
        flight.callWhenFinished = "OnProjectileLanded";
        mProjectiles[flight] = units;
    }

    void OnProjectileLanded(UITweener flight)
    {
        List<Unit> units;
        if (!mProjectiles.TryGetValue(flight, out units))
        {
            return;
        }
        mProjectiles.Remove(flight);
        Destroy(flight.gameObject);

        foreach (Unit unit in units)
        {
            if (unit != null && unit.gameObject.activeSelf && hit != null)
            {
                hit(this, attacker, unit);
            }
        }

        if (mProjectiles.Count == 0)
        {
            if (finished != null)
            {
                finished(this);
            }
            Destroy(this);
        }
    }
}
