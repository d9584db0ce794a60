/*
 * Switches scenes through a scene named Empty, so that asset bundles and unused assets are freed
 * before the next scene loads. A singleton is created on first access and kept across scene loads,
 * and it runs one load coroutine at a time. The coroutine shows a camera that draws nothing, loads
 * Empty, unloads bundles and collects garbage. It then loads the target's bundles, adds the target
 * scene and destroys the camera one frame later.
 */
using System;
using System.Collections;
using Plugins;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
  /// <summary>
  /// Starts with an empty handler, so it can be raised without a null check.
  /// </summary>
  public event Action BeforeSceneLoad = delegate {};

  static SceneSwitcher instance;

  public static SceneSwitcher Instance
  {
    get
    {
      if (instance == null)
      {
        var go = new GameObject("SceneSwitcher");
        instance = go.AddComponent<SceneSwitcher>();
        DontDestroyOnLoad(go);
      }

      return instance;
    }
  }

  Coroutine loadSceneCoroutine = null;

  AssetBundle loadedBundle;

  AssetBundle loadedSceneBundle;

  void Awake()
  {
    IOSLogger.Log("SceneSwitcher.Awake");
    // Instance assigns the field only after AddComponent has run this Awake, so that path passes,
    // and any later SceneSwitcher throws.
    if (instance != null)
    {
      throw new Exception();
    }
  }

  public void ReloadScene()
  {
    Instance.LoadScene(SceneManager.GetActiveScene().name);
  }

  public void LoadScene(string sceneName, Action actionBeforeLoadScene = null, bool loadBundle = true)
  {
    Debug.Log("SceneSwitcher.LoadScene " + sceneName);
    // Calls made while a load is running are dropped.
    if (loadSceneCoroutine != null)
    {
      Debug.LogWarning("already loading scene");
      return;
    }
    BeforeSceneLoad();
    loadSceneCoroutine = StartCoroutine(CoLoadScene(sceneName, actionBeforeLoadScene, loadBundle));
  }

  IEnumerator CoLoadScene(string sceneName, Action actionBeforeLoadScene, bool loadBundle = true)
  {
    Debug.Log("SceneSwitcher.CoLoadScene " + sceneName);
    var go = new GameObject("go");
    var camera = go.AddComponent<Camera>();
    camera.clearFlags = CameraClearFlags.Skybox;
    camera.backgroundColor = Color.black;
    camera.cullingMask = 0;
    DontDestroyOnLoad(go);
    SceneManager.LoadScene("Empty", LoadSceneMode.Single);
    yield return null;

    // Unload(true) also destroys the assets loaded from the bundles, and here it runs only after
    // Empty has replaced the old scene.
    UnloadBundles();
    yield return null;

    Resources.UnloadUnusedAssets();
    GC.Collect();
    yield return null;

    if (actionBeforeLoadScene != null)
    {
      actionBeforeLoadScene();
    }

    // The guard is cleared here, so LoadScene accepts a new request from this point on, before the
    // target scene loads.
    loadSceneCoroutine = null;

    if (loadedBundle != null)
    {
      throw new Exception("loadedBundle != null");
    }
    if (loadedSceneBundle != null)
    {
      throw new Exception("loadedSceneBundle != null");
    }

    if (!AssetBundleUtils.DirectAssetsLoading)
    {
      // For example, Battle loads bundles/battle and scenes/battle.
      string bundleName = sceneName.ToLowerInvariant();
      if (loadBundle)
      {
        loadedBundle = AssetBundleUtils.LoadBundle("bundles/" + bundleName, GetType().Name);
      }
      loadedSceneBundle = AssetBundleUtils.LoadBundle("scenes/" + bundleName, GetType().Name);
    }

    Debug.Log("SceneManager.LoadScene " + sceneName);
    // Additive mode keeps Empty loaded beside the target, and the target is made active a frame
    // later if it reports isLoaded.
    SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    yield return null;

    var loadedScene = SceneManager.GetSceneByName(sceneName);
    if (loadedScene.isLoaded)
    {
      SceneManager.SetActiveScene(loadedScene);
    }
    
    Debug.Log("CoDestroyCamera");
    StartCoroutine(CoDestroyCamera(go));
  }

  IEnumerator CoDestroyCamera(GameObject camera)
  {
    yield return null;
    Destroy(camera);
    Debug.Log("CoDestroyCamera done");
  }

  void UnloadBundles()
  {
    if (loadedSceneBundle != null)
    {
      IOSLogger.Log("SceneSwitcher unloading scene bundle");
      loadedSceneBundle.Unload(true);
      loadedSceneBundle = null;
    }
    if (loadedBundle != null)
    {
      IOSLogger.Log("SceneSwitcher unloading bundle");
      loadedBundle.Unload(true);
      loadedBundle = null;
    }
  }
}
