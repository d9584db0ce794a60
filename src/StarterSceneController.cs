/*
 * Controls the first scene. It makes sure the ads object exists, loads the splash asset and scene
 * bundles unless assets load directly, and then opens the Splash scene. The object survives that
 * scene change and, when SplashSceneController requests it, destroys itself and unloads both
 * bundles.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StarterSceneController : MonoBehaviour {
	private static StarterSceneController instance;

	private string pathPrefix;

	private AssetBundle splashAssetsBundle;

	private AssetBundle splashSceneBundle;

	private void Awake() {
		Plugins.IOSLogger.Log("StarterSceneController.Awake");
		if (GameObject.Find("AndroidCallUnity") == null) {
			new GameObject("AndroidCallUnity").AddComponent<YAdsController>().Init();
		}
		instance = this;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		// Subscribed before the Splash scene loads, so the request raised there reaches this
		// object.
		SplashSceneController.UnloadSplashBundlesRequested += UnloadSplashBundles;
		if (!AssetBundleUtils.DirectAssetsLoading) {
			splashAssetsBundle = AssetBundleUtils.LoadBundle("bundles/splash", base.GetType().Name);
			splashSceneBundle = AssetBundleUtils.LoadBundle("scenes/splash", base.GetType().Name);
		}
		SceneManager.LoadScene("Splash");
	}

	private void UnloadSplashBundles() {
		Plugins.IOSLogger.Log("StarterSceneController.Unload");
		if (instance == null) {
			throw new InvalidOperationException("StarterSceneController.Unload");
		}
		UnityEngine.Object.Destroy(base.gameObject);
		if (!AssetBundleUtils.DirectAssetsLoading) {
			// Unload(true) also destroys the objects that were loaded from each bundle.
			splashSceneBundle.Unload(true);
			splashAssetsBundle.Unload(true);
		}
		instance = null;
	}
}
