/*
 * Fills the dialog's name, description and picture from a unit as soon as the unit is assigned.
 */
using UnityEngine;

/// <summary>
/// Tells the player which unit was unlocked.
/// </summary>
public class UnitUnlockedDialog : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public UI2DSprite unitSprite;

    Unit mUnit;

    public Unit unit
    {
        get { return mUnit; }
        set
        {
            mUnit = value;
            nameLabel.text = mUnit.friendlyName;
            descriptionLabel.text = mUnit.description;
            // The picture comes from the SpriteRenderer on the unit's first child, so that child
            // must exist.
            unitSprite.sprite2D = mUnit.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite;
        }
    }
}
