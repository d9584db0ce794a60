using System;

/// <summary>
/// Gives MenuManager the single instance of one menu type, however that menu is stored (a prefab
/// copy kept for the scene, or a menu loaded from an asset bundle on first request).
/// </summary>
public interface ICommonMenuGetter
{
    /// <summary>
    /// Creates the menu on first request; the priority picks the layer a new instance is put under.
    /// </summary>
    CommonMenu GetMenu(MenuManager.MenuPriority priority);

    /// <summary>
    /// Releases what the storage loaded; a storage that keeps its menu for the scene does nothing.
    /// </summary>
    void UnloadMenu(bool disposeLoader);

    Type GetMenuType();
}
