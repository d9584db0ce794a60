using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Falling leaves of the first set's battles: when the final wave comes, a gust of leaves is
/// spawned across the field under this object. The count and spread are plain values.
/// </summary>
public class LeafManager : MonoBehaviour
{
    [SerializeField] private List<GameObject> leafPrefabs = new List<GameObject>();
    [SerializeField] private int leavesForFinalWave = 20;
    [SerializeField] private Vector2 spreadX = new Vector2(-200f, 400f);
    [SerializeField] private Vector2 spreadY = new Vector2(0f, 150f);

    public void SpawnForFinalWave()
    {
        if (!gameObject.activeInHierarchy || leafPrefabs.Count == 0)
        {
            return;
        }

        for (int i = 0; i < leavesForFinalWave; i++)
        {
            var prefab = leafPrefabs[Random.Range(0, leafPrefabs.Count)];
            if (prefab == null)
            {
                continue;
            }

            var leaf = Instantiate(prefab, transform, false);
            leaf.transform.localPosition = new Vector3(
                Random.Range(spreadX.x, spreadX.y),
                Random.Range(spreadY.x, spreadY.y),
                0f);
        }
    }
}
