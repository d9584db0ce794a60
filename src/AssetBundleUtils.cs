using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads the scene and asset bundles under StreamingAssets/AssetBundles. In the editor, or in a
/// build that ships no bundles, assets are loaded directly instead.
/// </summary>
public static class AssetBundleUtils
{
    private static string BundlesRoot
    {
        get { return Path.Combine(Application.streamingAssetsPath, "AssetBundles"); }
    }

    public static bool DirectAssetsLoading
    {
        get { return Application.isEditor || !Directory.Exists(BundlesRoot); }
    }

    /// <summary>
    /// Null (with an error logged) when the bundle file is missing.
    /// </summary>
    public static AssetBundle LoadBundle(string bundlePath, string requester)
    {
        string path = Path.Combine(BundlesRoot, bundlePath);
        AssetBundle bundle = AssetBundle.LoadFromFile(path);
        if (bundle == null)
        {
            Debug.LogErrorFormat("AssetBundleUtils.LoadBundle, {0} failed to load {1}", requester, path);
        }
        else
        {
            Plugins.IOSLogger.Log(string.Format("AssetBundleUtils.LoadBundle {0} for {1}", bundlePath, requester));
        }
        return bundle;
    }

    /// <summary>
    /// Runs the load as a coroutine of host and passes the bundle, or null, to onLoaded.
    /// </summary>
    public static void LoadBundleAsync(string bundlePath, string requester, MonoBehaviour host, Action<AssetBundle> onLoaded)
    {
        host.StartCoroutine(CoLoadBundle(bundlePath, requester, onLoaded));
    }

    private static IEnumerator CoLoadBundle(string bundlePath, string requester, Action<AssetBundle> onLoaded)
    {
        string path = Path.Combine(BundlesRoot, bundlePath);
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        if (request.assetBundle == null)
        {
            Debug.LogErrorFormat("AssetBundleUtils.LoadBundleAsync, {0} failed to load {1}", requester, path);
        }
        else
        {
            Plugins.IOSLogger.Log(string.Format("AssetBundleUtils.LoadBundleAsync {0} for {1}", bundlePath, requester));
        }
        onLoaded(request.assetBundle);
    }
}
