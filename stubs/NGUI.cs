// Stand-ins for the NGUI toolkit: the UI root and camera, widgets (labels, sprites, panels),
// grids, buttons, drag and drop, and tweens that run over frames.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    /// <summary>The live UI roots, in the order they woke.</summary>
    public static List<UIRoot> list = new List<UIRoot>();

    public int maximumHeight = 640;

    void Awake()
    {
        list.Add(this);
    }

    void OnDestroy()
    {
        list.Remove(this);
    }
}

public class UICamera : MonoBehaviour
{
    /// <summary>The camera of the first live UICamera.</summary>
    public static Camera mainCamera
    {
        get
        {
            foreach (Component component in Engine.components)
            {
                if (component is UICamera && component.gameObject.activeInHierarchy)
                {
                    return component.GetComponent<Camera>();
                }
            }
            return null;
        }
    }
}

public class UIWidget : MonoBehaviour
{
    public float alpha = 1;
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
    public Color gradientTop = Color.white;
    public Color gradientBottom = Color.white;
}

public class UISprite : UIWidget
{
    public int width = 100;
    public int depth;
}

public class UI2DSprite : UIWidget
{
    public Sprite sprite2D;
}

public class UIPanel : MonoBehaviour
{
    public float alpha = 1;
}

/// <summary>
/// Lays its active children out in rows of maxPerLine (one row when 0), cellWidth by cellHeight.
/// </summary>
public class UIGrid : MonoBehaviour
{
    public float cellWidth = 100;
    public float cellHeight = 100;
    public int maxPerLine;

    public void Reposition()
    {
        int index = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            int column = maxPerLine > 0 ? index % maxPerLine : index;
            int row = maxPerLine > 0 ? index / maxPerLine : 0;
            child.localPosition = new Vector3(column * cellWidth, -row * cellHeight, 0);
            index++;
        }
    }
}

public class UIButton : MonoBehaviour
{
}

public class UIButtonScale : MonoBehaviour
{
}

/// <summary>
/// A drop onto a surface puts a copy of the item under it, then tells the copy with
/// OnNGUINotifyDragDropEnd.
/// </summary>
public class UIDragDropItem : MonoBehaviour
{
    void OnDragDropRelease(GameObject surface)
    {
        if (!enabled || surface == null)
        {
            return;
        }
        GameObject copy = NGUITools.AddChild(surface, gameObject);
        copy.SendMessage("OnNGUINotifyDragDropEnd");
    }
}

public static class RealTime
{
    public static float deltaTime
    {
        get { return Time.deltaTime; }
    }
}

public static class NGUITools
{
    /// <summary>
    /// A copy of the prefab under the parent, at its origin, on the parent's layer.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject copy = (GameObject)Object.Instantiate(prefab);
        copy.transform.parent = parent.transform;
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localScale = Vector3.one;
        copy.layer = parent.layer;
        return copy;
    }

    public static T FindInParents<T>(GameObject gameObject) where T : Component
    {
        for (Transform t = gameObject.transform; t != null; t = t.parent)
        {
            T found = t.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}

/// <summary>
/// Moves a value from its start to its end over duration seconds, after delay seconds, while
/// enabled; at the end it disables itself and sends callWhenFinished, with itself as argument,
/// to eventReceiver.
/// </summary>
public class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1;
    public bool ignoreTimeScale = true;
    public GameObject eventReceiver;
    public string callWhenFinished;

    float mFactor;
    float mDelayLeft = -1;

    void Update()
    {
        if (mDelayLeft < 0)
        {
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0)
        {
            mDelayLeft -= Time.deltaTime;
            if (mDelayLeft > 0)
            {
                return;
            }
            mDelayLeft = 0;
        }
        mFactor = duration <= 0 ? 1 : Mathf.Min(1, mFactor + Time.deltaTime / duration);
        Apply(mFactor);
        if (mFactor >= 1)
        {
            enabled = false;
            mFactor = 0;
            mDelayLeft = -1;
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
            {
                eventReceiver.SendMessage(callWhenFinished, this);
            }
        }
    }

    public void Play()
    {
        enabled = true;
    }

    public void ResetToBeginning()
    {
        mFactor = 0;
        mDelayLeft = -1;
        Apply(0);
    }

    protected virtual void Apply(float factor)
    {
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;

    protected override void Apply(float factor)
    {
        Vector3 value = Vector3.Lerp(from, to, factor);
        if (worldSpace)
        {
            transform.position = value;
        }
        else
        {
            transform.localPosition = value;
        }
    }

    /// <summary>
    /// A new tween on the object, from where it is to the position, started.
    /// </summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 position, bool worldSpace)
    {
        TweenPosition tween = go.AddComponent<TweenPosition>();
        tween.worldSpace = worldSpace;
        tween.from = worldSpace ? go.transform.position : go.transform.localPosition;
        tween.to = position;
        tween.duration = duration;
        return tween;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void Apply(float factor)
    {
        transform.localScale = Vector3.Lerp(from, to, factor);
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = go.AddComponent<TweenScale>();
        tween.from = go.transform.localScale;
        tween.to = scale;
        tween.duration = duration;
        return tween;
    }
}

/// <summary>
/// Fades the object's panel, or else its widget.
/// </summary>
public class TweenAlpha : UITweener
{
    public float from = 1;
    public float to = 1;

    protected override void Apply(float factor)
    {
        float value = Mathf.Lerp(from, to, factor);
        UIPanel panel = GetComponent<UIPanel>();
        UIWidget widget = GetComponent<UIWidget>();
        if (panel != null)
        {
            panel.alpha = value;
        }
        else if (widget != null)
        {
            widget.alpha = value;
        }
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = go.AddComponent<TweenAlpha>();
        UIPanel panel = go.GetComponent<UIPanel>();
        UIWidget widget = go.GetComponent<UIWidget>();
        tween.from = panel != null ? panel.alpha : (widget != null ? widget.alpha : 1);
        tween.to = alpha;
        tween.duration = duration;
        return tween;
    }
}
