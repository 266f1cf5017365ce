using UnityEngine;

/// <summary>
/// Shows a unit's name, description and numbers.
/// </summary>
public class UnitStatsPopup : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public UILabel healthLabel;
    public UILabel powerLabel;
    public UILabel rangeLabel;
    public UILabel speedLabel;

    /// <summary>
    /// Shows the unit; the second unit is not shown.
    /// </summary>
    public void Populate(Unit unit, Unit other)
    {
        nameLabel.text = unit.friendlyName;
        descriptionLabel.text = unit.description;
        healthLabel.text = unit.health + "/" + unit.maxHealth;
        powerLabel.text = unit.attackInfo.power.ToString();
        rangeLabel.text = unit.attackInfo.maxRange.ToString();
        speedLabel.text = unit.speed.ToString();
    }
}
