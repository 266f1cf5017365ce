using UnityEngine;

/// <summary>
/// Bridge to the interstitial ads. The platform calls are empty here: interstitials count as
/// supported, and showing one only logs that it was shown.
/// </summary>
public class AdHelper : MonoBehaviour
{
    public bool AreInterstitialsSupported()
    {
        return true;
    }

    public void ShowInterstitial()
    {
        Debug.Log("[ad] interstitial shown");
    }
}
