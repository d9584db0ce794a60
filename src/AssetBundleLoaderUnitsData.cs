/*
 * Unit data loader that loads a second bundle before certain unit types. The constructor fills a
 * map from four unit types to the type each depends on. LoadBundle loads the mapped type first and
 * then the requested one, both through the shared cache of the base loader. Unloading the
 * requested type leaves its dependency loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleLoaderUnitsData : AssetBundleLoader<CreatureTemplate.CreatureType, UnitDataScriptableObject>
{
  /// <summary>
  /// Keys are the dependent types and values are what they need. No value is also a key, so a
  /// dependency chain is one step long.
  /// </summary>
  SortedDictionary<CreatureTemplate.CreatureType, CreatureTemplate.CreatureType> dependencies = new SortedDictionary<CreatureTemplate.CreatureType, CreatureTemplate.CreatureType>();

  public AssetBundleLoaderUnitsData(string pathPrefix) : base(pathPrefix)
  {
    dependencies.Add(CreatureTemplate.CreatureType.z_nakedRun, CreatureTemplate.CreatureType.z_naked);
    dependencies.Add(CreatureTemplate.CreatureType.z_alienNakedRun, CreatureTemplate.CreatureType.z_alienNaked);
    dependencies.Add(CreatureTemplate.CreatureType.z_pumpkinNakedRun, CreatureTemplate.CreatureType.z_pumpkinNaked);
    dependencies.Add(CreatureTemplate.CreatureType.z_xmasNakedRun, CreatureTemplate.CreatureType.z_xmasNaked);
  }

  public override UnitDataScriptableObject LoadBundle(CreatureTemplate.CreatureType bundleName)
  {
    CreatureTemplate.CreatureType dependData;
    if (dependencies.TryGetValue(bundleName, out dependData))
    {
      // This goes through the override again, so a dependency would pull in its own dependencies
      // too. Its returned asset is discarded because it only needs to be cached.
      LoadBundle(dependData);
    }

    return base.LoadBundle(bundleName);
  }
}
