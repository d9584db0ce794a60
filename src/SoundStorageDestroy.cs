/*
 * Ties a loaded sound bundle to this component's lifetime: Init must supply the bundle, the shared
 * bundle-to-instance map and the loader, and when Unity destroys the object it removes the map
 * entry and unloads the bundle.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundStorageDestroy : MonoBehaviour
{
  SoundManager.SoundBundle bundle;
  Dictionary<SoundManager.SoundBundle, MonoBehaviour> bundleToInstance;
  AssetBundleLoader<SoundManager.SoundBundle, GameObject> loader;

  public SoundStorageDestroy()
  {
  }

  public void Init(SoundManager.SoundBundle bundle, Dictionary<SoundManager.SoundBundle, MonoBehaviour> bundleToInstance, AssetBundleLoader<SoundManager.SoundBundle, GameObject> loader)
  {
    this.bundle = bundle;
    this.bundleToInstance = bundleToInstance;
    this.loader = loader;
  }

  private void OnDestroy()
  {
    bundleToInstance.Remove(bundle);

    loader.UnloadBundle(bundle, true);
  }
}
