using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows dialogs one at a time, in order.
/// </summary>
public class DialogQueue : MonoBehaviour
{
    ModalDialog mCurrent;
    List<ModalDialog> mWaiting = new List<ModalDialog>();

    /// <summary>
    /// Queues the dialog at the given place in the line (the end by default); it shows when every
    /// dialog before it has closed.
    /// </summary>
    public void ShowDialog(ModalDialog dialog, int position = -1)
    {
        if (position < 0)
        {
            position = mWaiting.Count;
        }
        mWaiting.Insert(position, dialog);
        ShowNext();
    }

    public bool AnyDialogsOpen()
    {
        mWaiting.RemoveAll(dialog => dialog == null);
        return IsCurrentOpen() || mWaiting.Count > 0;
    }

    bool IsCurrentOpen()
    {
        return mCurrent != null && mCurrent.gameObject.activeSelf;
    }

    void ShowNext()
    {
        mWaiting.RemoveAll(dialog => dialog == null);
        if (IsCurrentOpen() || mWaiting.Count == 0)
        {
            return;
        }
        mCurrent = mWaiting[0];
        mWaiting.RemoveAt(0);
        mCurrent.gameObject.SetActive(true);
    }

    void Update()
    {
        ShowNext();
    }
}
