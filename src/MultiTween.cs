using UnityEngine;

/// <summary>
/// A group of tweens that reports when all of them are done.
/// </summary>
public class MultiTween : MonoBehaviour
{
    public delegate void MultiTweenFinished(MultiTween tween);

    public event MultiTweenFinished finished;

    protected void RaiseFinished()
    {
        if (finished != null)
        {
            finished(this);
        }
    }
}
