using UnityEngine;

/// <summary>
/// Drags the main camera over the battle with a finger or the mouse, only along the axes where the
/// battle's box is larger than the camera's view, and keeps the view inside the box.
/// </summary>
public class DragHelper
{
    // How far, in pixels, a press must move before it counts as a drag.
    const float mDragThreshold = 10;

    public bool isPinchingEnabled;
    public bool isDraggingEnabled = true;
    public bool canDragX;
    public bool canDragY;

    bool mIsDragging;
    bool mPressed;
    int mFingerId = -1;
    Vector3 mStartPosition;
    Vector3 mLastPosition;

    public bool isDragging
    {
        get { return mIsDragging; }
    }

    public void Setup(BoxCollider box)
    {
        DetermineDraggability(box);
    }

    public void Start(Vector3 screenPosition, int fingerId)
    {
        if (!isDraggingEnabled || mPressed)
        {
            return;
        }
        mPressed = true;
        mFingerId = fingerId;
        mStartPosition = screenPosition;
        mLastPosition = screenPosition;
    }

    public void Drag(Vector3 screenPosition, int fingerId)
    {
        if (!isDraggingEnabled || !mPressed || fingerId != mFingerId)
        {
            return;
        }
        if (!mIsDragging && VectorHelper.DistanceWithoutZ(screenPosition, mStartPosition) > mDragThreshold)
        {
            mIsDragging = true;
        }
        if (mIsDragging)
        {
            Camera camera = Camera.main;
            Vector3 offset = camera.ScreenToWorldPoint(mLastPosition) - camera.ScreenToWorldPoint(screenPosition);
            offset.x = canDragX ? offset.x : 0;
            offset.y = canDragY ? offset.y : 0;
            offset.z = 0;
            camera.transform.position += offset;
        }
        mLastPosition = screenPosition;
    }

    public void End(Vector3 screenPosition, int fingerId)
    {
        if (fingerId != mFingerId)
        {
            return;
        }
        mPressed = false;
        mIsDragging = false;
        mFingerId = -1;
    }

    /// <summary>
    /// An axis can be dragged when the box is larger than the camera's view along it.
    /// </summary>
    public void DetermineDraggability(BoxCollider box)
    {
        Camera camera = Camera.main;
        Bounds bounds = box.bounds;
        canDragX = bounds.size.x > 2 * HalfViewWidth(camera);
        canDragY = bounds.size.y > 2 * camera.orthographicSize;
    }

    /// <summary>
    /// Moves the camera back so its view stays inside the box along the draggable axes.
    /// </summary>
    public void EnforceConstraints(BoxCollider box)
    {
        Camera camera = Camera.main;
        Bounds bounds = box.bounds;
        Vector3 position = camera.transform.position;
        float halfWidth = HalfViewWidth(camera);
        float halfHeight = camera.orthographicSize;
        if (canDragX)
        {
            position.x = Mathf.Min(Mathf.Max(position.x, bounds.min.x + halfWidth), bounds.max.x - halfWidth);
        }
        if (canDragY)
        {
            position.y = Mathf.Min(Mathf.Max(position.y, bounds.min.y + halfHeight), bounds.max.y - halfHeight);
        }
        camera.transform.position = position;
    }

    float HalfViewWidth(Camera camera)
    {
        return camera.orthographicSize * Screen.width / Screen.height;
    }
}
