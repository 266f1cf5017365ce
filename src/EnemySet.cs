/// <summary>
/// The enemies a random battle draws from, by rarity.
/// </summary>
[System.Serializable]
public class EnemySet
{
    public Unit[] commonEnemies;
    public Unit[] uncommonEnemies;
    public Unit[] rareEnemies;
    public Unit[] uniqueEnemies;
}
