using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts a mission's road objects (MissionInfo.MissionObjects) into the battle: each entry names
/// one of the prefabs listed here and gives its position.
/// </summary>
public class MissionObjectsManager : MonoBehaviour
{
    /// <summary>
    /// A prefab that can stand on a mission's road. InitGame places it for a battle, InitEditor
    /// for the map editor, and ConvertToInfo writes its placement back.
    /// </summary>
    public interface IMissionObject
    {
        MissionInfo.MissionObject ConvertToInfo();

        void InitEditor(MissionInfo.MissionObject configData);

        void InitGame(MissionInfo.MissionObject configData);
    }

    [SerializeField]
    private List<GameObject> objectPrefabs = new List<GameObject>();

    private readonly List<IMissionObject> spawnedObjects = new List<IMissionObject>();

    public IEnumerable<IMissionObject> SpawnedObjects
    {
        get { return spawnedObjects; }
    }

    public void SpawnObjects(MissionInfo mission, Transform holder)
    {
        if (mission.MissionObjects == null)
        {
            return;
        }

        foreach (var objectInfo in mission.MissionObjects)
        {
            var prefab = FindPrefab(objectInfo.Name);
            if (prefab == null)
            {
                Debug.LogWarningFormat("MissionObjectsManager: no prefab named {0} for mission {1}", objectInfo.Name, mission.Id);
                continue;
            }

            var instance = Instantiate(prefab, holder, false);
            var missionObject = instance.GetComponent<IMissionObject>();
            if (missionObject == null)
            {
                Debug.LogWarningFormat("MissionObjectsManager: prefab {0} is not a mission object", objectInfo.Name);
                Destroy(instance);
                continue;
            }

            missionObject.InitGame(objectInfo);
            spawnedObjects.Add(missionObject);
        }
    }

    private GameObject FindPrefab(string objectName)
    {
        foreach (var prefab in objectPrefabs)
        {
            if (prefab != null && prefab.name == objectName)
            {
                return prefab;
            }
        }
        return null;
    }
}
