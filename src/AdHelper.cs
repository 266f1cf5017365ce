using UnityEngine;

/// <summary>
/// Bridge to the interstitial ads. The platform calls are empty here: interstitials are not
/// supported and none is shown.
/// </summary>
public class AdHelper : MonoBehaviour
{
    public bool AreInterstitialsSupported()
    {
        return false;
    }

    public void ShowInterstitial()
    {
    }
}
