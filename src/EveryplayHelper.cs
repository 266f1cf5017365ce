using UnityEngine;

/// <summary>
/// Bridge to Everyplay's gameplay recording. The platform calls are empty here: nothing can be
/// recorded or shared.
/// </summary>
public class EveryplayHelper : MonoBehaviour
{
    public bool CanRecord()
    {
        return false;
    }

    public void StartRecording()
    {
    }

    public void StopRecording()
    {
    }

    public void SetMetadata(string key, object value)
    {
    }

    public void ShowSharing()
    {
    }
}
