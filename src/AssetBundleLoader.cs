/*
 * Loads a named asset bundle from the StreamingAssets folder on first request, caches it, and lets
 * callers unload one bundle or all of them. LoadBundle turns the key into a lower-case name and
 * looks it up in the cache. On a miss it loads the bundle from disk, pulls out the asset that has
 * the same name, and stores both in an entry. UnloadBundle, UnloadAll and Dispose release entries
 * through IEntry.Unload and then drop them from the cache. After that, the next LoadBundle for the
 * same key reads the bundle from disk again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class AssetBundleLoader<TKey, TValue> : IDisposable where TValue : UnityEngine.Object
{
    /// <summary>
    /// Lets the cache hold any entry kind that can hand out its main asset and release what it
    /// holds.
    /// </summary>
    interface IEntry
    {
        TValue MainAsset { get; }
        void Unload();
    }


    class Entry : IEntry
    {
        public TValue MainAsset { get; private set; }
        AssetBundle bundle;

        public Entry(AssetBundle bundle, TValue mainAsset)
        {
            this.bundle = bundle;
            this.MainAsset = mainAsset;
        }

        public void Unload()
        {
          // Passing true also unloads the objects already loaded from the bundle, so a MainAsset
          // handed out earlier no longer refers to a live object.
          bundle.Unload(true);
        }
    }

    class EditorEntry : IEntry
    {
        public TValue MainAsset { get; private set; }

        public EditorEntry(TValue mainAsset)
        {
            this.MainAsset = mainAsset;
        }

        public void Unload()
        {
            this.MainAsset = null;
        }
    }

  /// <summary>
  /// The relative prefix with a trailing slash, used only in log text.
  /// </summary>
  private string pathPrefixShort;
  /// <summary>
  /// The full directory the bundle files are read from, with a trailing slash.
  /// </summary>
  private string pathPrefix;

  /// <summary>
  /// Maps each lower-case bundle name to its entry, so each bundle is loaded from disk at most once
  /// while it stays in here.
  /// </summary>
  private SortedDictionary<string, IEntry> loadedBundles = new SortedDictionary<string, IEntry>();

  public AssetBundleLoader(string pathPrefix)
  {
    this.pathPrefixShort = pathPrefix + "/";
    // Example: a prefix of "units" gives "<streamingAssetsPath>/AssetBundles/units/".
    this.pathPrefix = Application.streamingAssetsPath + "/AssetBundles/" + pathPrefix + "/";
  }

  public virtual TValue LoadBundle(TKey key)
  {
    var sbundleName = key.ToString();

    // Lower-casing means keys whose strings differ only in letter case share one bundle and one
    // entry. For example, a key that prints as "Tank" is cached and loaded as "tank".
    var bundleName = sbundleName.ToLowerInvariant();

    IEntry entry;
    if (!this.loadedBundles.TryGetValue(bundleName, out entry))
    {
      if (AssetBundleUtils.DirectAssetsLoading)
      {
        var stopwatch = Stopwatch.StartNew();
        entry = this.LoadEditorEntry(bundleName);
        stopwatch.Stop();
        UnityEngine.Debug.LogFormat("LoadEditorEntry {0}, elapsed {1}s", bundleName, stopwatch.Elapsed.TotalSeconds);
      }
      else
      {
        entry = this.LoadEntry(bundleName);
      }

      // An entry is added only after loading succeeds, because a failed load throws before this
      // line and leaves the cache unchanged.
      this.loadedBundles.Add(bundleName, entry);
    }


    return entry.MainAsset;
  }

  private Entry LoadEntry(string bundleName)
  {
    // The file name is the lower-case bundle name with no extension, for example "<prefix>tank".
    var path_ = this.pathPrefix + bundleName;

    var stopwatch = Stopwatch.StartNew();
    var bundle = AssetBundle.LoadFromFile(path_);
    stopwatch.Stop();

    if (bundle == null)
    {
      throw new Exception("AssetBundle not found at path '" + path_ + "'");
    }
    // Logs whole seconds and zero-padded milliseconds, so an elapsed time of 1.045 s appears as
    // "1.045".
    Plugins.IOSLogger.Log(string.Format("Loaded bundle {0}. Duration {1}.{2}; Ticks: {3}", this.pathPrefixShort + bundleName, (int)stopwatch.Elapsed.TotalSeconds, stopwatch.Elapsed.Milliseconds.ToString("D3"), Game.Ticks));

    // The main asset inside the bundle must carry the same lower-case name as the bundle itself.
    var mainAsset = bundle.LoadAsset<TValue>(bundleName);

    if (mainAsset == null)
    {
      throw new Exception("Failed to load bundle for id " + bundleName);
    }

    return new Entry(bundle, mainAsset);
  }

  private EditorEntry LoadEditorEntry(string bundleName)
  {
    throw new Exception("AssetBundleLoader. Failed to load EditorEntry: " + bundleName);
  }

  public void UnloadBundle(TKey key, bool checkExists)
  {
        var sbundleName = key.ToString();

        var bundleName = sbundleName.ToLowerInvariant();

        // When checkExists is true, a bundle that is not loaded is ignored. When it is false, a
        // missing bundle throws.
        if (!this.loadedBundles.ContainsKey(bundleName))
    {
      if (checkExists)
      {
        return;
      }

      throw new Exception("UnloadBundle(). Bundle not loaded: " + bundleName);
    }

    var entry = this.loadedBundles[bundleName];
    UnityEngine.Debug.Log("Unloading bundle " + this.pathPrefixShort + entry.MainAsset.name + "; Ticks: " + Game.Ticks);
    entry.Unload();
    // The entry is removed only after Unload returns, so an exception from Unload leaves it
    // cached.
    this.loadedBundles.Remove(bundleName);
  }

  public void UnloadAll()
  {
    foreach (var entry in this.loadedBundles.Values)
    {
      UnityEngine.Debug.Log("Unloading bundle " + this.pathPrefixShort + entry.MainAsset.name + "; Ticks: " + Game.Ticks);
      entry.Unload();
    }
    // The dictionary is cleared after the loop because removing items while enumerating Values
    // would throw.
    this.loadedBundles.Clear();
  }

  public void Dispose()
  {
    this.UnloadAll();
  }
}
