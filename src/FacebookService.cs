using UnityEngine;

/// <summary>
/// Bridge to Facebook sign-in and sharing. The platform calls are empty here: no one is signed in,
/// a sign-in reports that it failed, and the feed dialog shows nothing.
/// </summary>
public class FacebookService : MonoBehaviour
{
    public delegate void FacebookLoginSucceeded();
    public delegate void FacebookLoginFailed();

    public event FacebookLoginSucceeded loginSucceeded;
    public event FacebookLoginFailed loginFailed;

    static FacebookService mInstance;

    public static FacebookService instance
    {
        get { return mInstance; }
    }

    void Awake()
    {
        mInstance = this;
    }

    public bool IsLoggedIn()
    {
        return false;
    }

    public void Login()
    {
        if (loginFailed != null)
        {
            loginFailed();
        }
    }

    public void ShowFeedDialog(string link, string name, string caption, string description, string picture)
    {
    }
}
