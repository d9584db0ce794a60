/*
 * Starts the splash scene. It shows the top banner and waits for CrashHandler. It then loads the
 * common bundle unless assets load directly, asks listeners to unload the splash bundles, and
 * switches to the Map scene.
 */
using System;
using UnityEngine;

public class SplashSceneController : MonoBehaviour {
	[SerializeField]
	private Camera mainCamera;

	public static event Action UnloadSplashBundlesRequested;

	private void Awake() {
		Plugins.IOSLogger.Log("SplashSceneController.Awake");
		YAdsController.ShowBanner("POSITION_TOP");
		CrashHandler.Instance.OnSplashSceneLoaded(OnCrashHandlerSuccess);
	}

	private void OnCrashHandlerSuccess() {
		new FontsController();
		if (!AssetBundleUtils.DirectAssetsLoading) {
			AssetBundleUtils.LoadBundleAsync("bundles/common", base.GetType().Name, this, OnBundleLoaded);
		} else {
			OnBundleLoaded(null);
		}
	}

	private void OnBundleLoaded(AssetBundle bundle) {
		Plugins.IOSLogger.Log("SplashSceneController.OnBundleLoaded");
		UnloadSplashBundlesRequested();
		// Clearing the static event drops its subscribers so they are not kept or called again.
		UnloadSplashBundlesRequested = null;
		SceneSwitcher.Instance.LoadScene("Map", null, true);
	}
}
