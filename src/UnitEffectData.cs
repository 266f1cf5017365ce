using UnityEngine;

/// <summary>
/// The names of a unit's sounds, played through SoundManager.PlayEffect; null is silent.
/// </summary>
public class UnitEffectData : MonoBehaviour
{
    public string attackSound;
    public string dieSound;
    public string moveSound;
}
