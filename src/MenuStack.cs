using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menus open over the scene, the last one on top.
/// </summary>
public class MenuStack : MonoBehaviour
{
    List<GameObject> mMenus = new List<GameObject>();

    // Menus still waiting to play their open animation, with the seconds left.
    Dictionary<GameObject, float> mWaiting = new Dictionary<GameObject, float>();

    /// <summary>
    /// Puts the menu prefab of that name under the UI root, on top of the stack, and has it play
    /// its open animation after the given seconds.
    /// </summary>
    public GameObject ShowMenu(string name, float openAnimationDelay = 0.3f)
    {
        GameObject prefab = (GameObject)Resources.Load(name);
        GameObject menu = NGUITools.AddChild(UIRoot.list[0].gameObject, prefab);
        mMenus.Add(menu);
        if (openAnimationDelay <= 0)
        {
            menu.SendMessage("PlayOpenAnimation", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            mWaiting[menu] = openAnimationDelay;
        }
        return menu;
    }

    public bool AnyMenusOpen()
    {
        mMenus.RemoveAll(menu => menu == null);
        return mMenus.Count > 0;
    }

    /// <summary>
    /// Closes the menu on top.
    /// </summary>
    public void GoBack()
    {
        if (AnyMenusOpen())
        {
            GameObject menu = mMenus[mMenus.Count - 1];
            mMenus.Remove(menu);
            Destroy(menu);
        }
    }

    public void CloseAllMenus()
    {
        while (AnyMenusOpen())
        {
            GoBack();
        }
    }

    void Update()
    {
        foreach (GameObject menu in new List<GameObject>(mWaiting.Keys))
        {
            mWaiting[menu] -= Time.deltaTime;
            if (menu == null || mWaiting[menu] <= 0)
            {
                mWaiting.Remove(menu);
                if (menu != null)
                {
                    menu.SendMessage("PlayOpenAnimation", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
