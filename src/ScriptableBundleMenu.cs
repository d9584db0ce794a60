/*
 * Loads a menu's scriptable asset from a bundle on first request, instantiates its menu once under
 * the priority's parent and caches it. UnloadMenu destroys the instance and either disposes the
 * loader or only unloads its bundles. When anything was released, it schedules an unused-asset
 * cleanup.
 */
using System;
using UnityEngine;

public class ScriptableBundleMenu<T> : ICommonMenuGetter where T : CommonBundleScriptableMenu {
	private AssetBundleLoader<string, T> loader;

	private CommonMenu menuObject;

	private T scriptable;

	public string BundleName { get; private set; }
	public string BundlePath { get; private set; }
	public Type MenuType { get; private set; }

	public ScriptableBundleMenu(string name, string path, Type menuType) {
		BundleName = name;
		BundlePath = path;
		MenuType = menuType;
	}

	public CommonMenu GetMenu(MenuManager.MenuPriority priority) {
		if (loader == null) {
			loader = new AssetBundleLoader<string, T>(BundlePath);
		}
		// Unity's null check is also true for a destroyed menu, so a destroyed instance is
		// rebuilt.
		if (menuObject == null) {
			scriptable = loader.LoadBundle(BundleName);
			menuObject = UnityEngine.Object.Instantiate(scriptable.Menu);
			menuObject.transform.SetParent(MenuManager.Instance.GetMenusParent(priority), false);
		}
		return menuObject;
	}

	public void UnloadMenu(bool disposeLoader) {
		bool unload = false;
		if (menuObject) {
			unload = true;
			UnityEngine.Object.Destroy(menuObject.gameObject);
			menuObject = null;
			scriptable = null;
		}
		if (loader != null) {
			unload = true;
			if (disposeLoader) {
				loader.Dispose();
				loader = null;
			} else {
				loader.UnloadAll();
			}
		}
		// The cleanup is scheduled only when a menu or loader was actually released.
		if (unload) {
			Game.Instance.UnloadUnusedAssetsInNextFrame();
		}
	}

	public Type GetMenuType() {
		return MenuType;
	}
}
