using UnityEngine;

/// <summary>
/// Makes dialogs from their prefabs.
/// </summary>
public class DialogCreator : MonoBehaviour
{
    /// <summary>
    /// The dialog prefab of that name under the UI root, with its text set, hidden until
    /// DialogQueue shows it.
    /// </summary>
    public ModalDialog CreateDialog(string name, string text = null)
    {
        GameObject prefab = (GameObject)Resources.Load(name);
        GameObject dialog = NGUITools.AddChild(UIRoot.list[0].gameObject, prefab);
        dialog.SetActive(false);

        ModalDialog modal = dialog.GetComponent<ModalDialog>();
        if (text != null)
        {
            modal.text = text;
        }
        return modal;
    }
}
