using System;
using UnityEngine;

/// <summary>
/// Common menu storage. Instantiates the menu prefab once in the constructor and keeps it
/// </summary>
public class SimpleMenuStorage : ICommonMenuGetter
{
    private Type menuType;
    private CommonMenu menuObject;

    public SimpleMenuStorage(CommonMenu prefab)
    {
        menuType = prefab.GetType();

        // Get object and attach it to main canvas with correct render priority
        menuObject = UnityEngine.Object.Instantiate(prefab);
        // Render priority decides which menu layer the instance is parented under.
        Transform parent = MenuManager.Instance.GetMenusParent(MenuManager.GetCommonMenuPriority(menuObject.GetType()));
        menuObject.transform.SetParent(parent, false);
    }

    public void UnloadMenu(bool disposeLoader)
    {
        // Do nothing
    }

    /// <summary>
    /// The priority is ignored; the same instance is always returned.
    /// </summary>
    public CommonMenu GetMenu(MenuManager.MenuPriority priority)
    {
        return menuObject;
    }

    public Type GetMenuType()
    {
        return menuType;
    }
}
