/*
 * Asset that holds prefabs and looks them up by exact, case-sensitive name; a miss logs an error
 * against this asset and returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrefabsHolder : ScriptableObject
{
	[SerializeField] string folderPath;
	[SerializeField] List<GameObject> prefabs;

	public GameObject GetPrefab(string prefabName)
	{
		// When names repeat, the first match in the list wins.
		GameObject go = prefabs.Find((GameObject s) => s.name.Equals(prefabName,StringComparison.Ordinal));
		if (go == null)
		{
			Debug.LogError("Prefab not found: " + prefabName, this);
		}
		return go;
	}
}
