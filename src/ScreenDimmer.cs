using UnityEngine;

/// <summary>
/// Dims the screen while a menu or a dialog is open, and reports when the dim goes.
/// </summary>
public class ScreenDimmer : MonoBehaviour
{
    public delegate void ScreenDimmerDestroyed();

    public event ScreenDimmerDestroyed screenDimmerDestroyed;

    bool mDimmed;

    void Update()
    {
        bool shouldDim = GetComponent<MenuStack>().AnyMenusOpen() || GetComponent<DialogQueue>().AnyDialogsOpen();
        if (shouldDim == mDimmed)
        {
            return;
        }
        mDimmed = shouldDim;
        if (!shouldDim && screenDimmerDestroyed != null)
        {
            screenDimmerDestroyed();
        }
    }
}
