using UnityEngine;

/// <summary>
/// Holds the prefabs and sprites that every battle uses.
/// </summary>
public class UniversalPrefabLinker : MonoBehaviour
{
    static UniversalPrefabLinker mInstance;

    public Sprite shadowSprite;
    public GameObject moveHighlightPrefab;
    public GameObject attackHighlightPrefab;
    public GameObject numberPopupPrefab;
    public GameObject[] deathAnimationPrefabs;

    public static UniversalPrefabLinker instance
    {
        get { return mInstance; }
    }

    void Awake()
    {
        mInstance = this;
    }
}
