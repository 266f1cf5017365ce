using UnityEngine;

/// <summary>
/// Bridge to Everyplay's gameplay recording. The platform calls are empty here: recording counts
/// as possible, and each call only logs what it was asked to do. Nothing is recorded or uploaded,
/// so Everyplay.UploadDidStart is never raised.
/// </summary>
public class EveryplayHelper : MonoBehaviour
{
    public bool CanRecord()
    {
        return true;
    }

    public void StartRecording()
    {
        Debug.Log("[everyplay] recording started");
    }

    public void StopRecording()
    {
        Debug.Log("[everyplay] recording stopped");
    }

    public void SetMetadata(string key, object value)
    {
        Debug.Log("[everyplay] metadata " + key + "=" + value);
    }

    public void ShowSharing()
    {
        Debug.Log("[everyplay] sharing shown");
    }
}
