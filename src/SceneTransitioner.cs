using UnityEngine;

/// <summary>
/// Changes scenes: fades out, loads the scene, fades in, then reports the fade-in as complete.
/// </summary>
public class SceneTransitioner : MonoBehaviour
{
    public delegate void FadeInForTransitionComplete(string transitionTarget);

    public event FadeInForTransitionComplete fadeInForTransitionComplete;

    // Seconds each fade takes.
    public float fadeTime = 0.3f;

    string mTarget;
    bool mFadingIn;
    float mTimer;

    public bool IsTransitioning()
    {
        return mTarget != null;
    }

    /// <summary>
    /// Starts the change to the scene, unless a change is already under way.
    /// </summary>
    public void Transition(string scene)
    {
        if (IsTransitioning())
        {
            return;
        }
        mTarget = scene;
        mFadingIn = false;
        mTimer = 0;
    }

    void Update()
    {
        if (mTarget == null)
        {
            return;
        }
        mTimer += Time.deltaTime;
        if (mTimer < fadeTime)
        {
            return;
        }
        mTimer = 0;
        if (!mFadingIn)
        {
            mFadingIn = true;
            Application.LoadLevel(mTarget);
        }
        else
        {
            string target = mTarget;
            mTarget = null;
            if (fadeInForTransitionComplete != null)
            {
                fadeInForTransitionComplete(target);
            }
        }
    }
}
