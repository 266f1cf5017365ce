using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays its tweens one after another. After each link it reports the link and the next one (null
/// after the last); after the last it reports that it finished and removes itself. An empty chain
/// finishes at once.
/// </summary>
public class TweenChain : MultiTween
{
    public delegate void ChainLinkFinished(object current, object next);

    public event ChainLinkFinished chainLinkFinished;

    List<UITweener> mTweens = new List<UITweener>();
    int mCurrent = -1;

    /// <summary>
    /// Adds a tween at the end of the chain; it waits until its turn.
    /// </summary>
    public void AddTween(UITweener tween)
    {
        tween.enabled = false;
        tween.eventReceiver = gameObject;
        tween.callWhenFinished = "OnChainTweenFinished";
        mTweens.Add(tween);
    }

    public void Play()
    {
        mCurrent = 0;
        if (mTweens.Count == 0)
        {
            Finish();
            return;
        }
        mTweens[0].Play();
    }

    void OnChainTweenFinished(UITweener tween)
    {
        if (mCurrent < 0 || mCurrent >= mTweens.Count || tween != mTweens[mCurrent])
        {
            return;
        }
        mCurrent++;
        UITweener next = mCurrent < mTweens.Count ? mTweens[mCurrent] : null;
        if (chainLinkFinished != null)
        {
            chainLinkFinished(tween, next);
        }
        if (next != null)
        {
            next.Play();
        }
        else
        {
            Finish();
        }
    }

    void Finish()
    {
        mCurrent = -1;
        RaiseFinished();
        Destroy(this);
    }
}
