using UnityEngine;

/// <summary>
/// Bridge to the platform's tweet sheet. The platform call is empty here: showing the sheet only
/// logs the tweet's text, and the result of a tweet arrives by name, as the plug-in would send it.
/// </summary>
public class TwitterInterface : MonoBehaviour
{
    public delegate void TwitterInterfaceTweetSucceeded();
    public delegate void TwitterInterfaceTweetFailed();

    public event TwitterInterfaceTweetSucceeded tweetSucceeded;
    public event TwitterInterfaceTweetFailed tweetFailed;

    public void ShowTwitterDialog(string text)
    {
        Debug.Log("[twitter] " + text);
    }

    private void TwitterInterfaceOnTweetSucceeded(string dataStr)
    {
        if (tweetSucceeded != null)
        {
            tweetSucceeded();
        }
    }

    private void TwitterInterfaceOnTweetFailed(string dataStr)
    {
        if (tweetFailed != null)
        {
            tweetFailed();
        }
    }
}
