using UnityEngine;

/// <summary>
/// A dialog with a text and buttons named "button_ok", "button_cancel" and so on. A pressed button
/// is reported by its name, then the dialog closes.
/// </summary>
public class ModalDialog : MonoBehaviour
{
    public delegate void ButtonPressed(ModalDialog dialog, string button);

    public event ButtonPressed buttonPressed;

    public UILabel textLabel;

    public string text
    {
        get { return textLabel.text; }
        set { textLabel.text = value; }
    }

    /// <summary>
    /// Called by the dialog's buttons with their name.
    /// </summary>
    public void OnButtonPressed(string button)
    {
        if (buttonPressed != null)
        {
            buttonPressed(this, button);
        }
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
