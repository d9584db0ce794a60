/*
 * Builds a battle scene's backdrop from a loaded resource set. Parallax layers are sprites tiled
 * in a horizontal row under fixed anchor transforms, while background and foreground scenery are
 * single prefab instances. Each Init method picks the set and keys, describes its layers, then
 * hands them to InstantiateParallaxObject and InstantiateGroundPrefab. MaxHeight is shared state
 * that rises whenever a built sprite is at least as tall and is never lowered, so it reflects the
 * tallest parallax sprite built so far.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundManager : MonoBehaviour
{
    /// <summary>
    /// Pairs a sprite key with the anchor transform its tiles go under and the sorting order they
    /// render at; the constructor's parent argument becomes SelfTransform.
    /// </summary>
    private class ParallaxObject
    {
        public ParallaxObject(
            int layerOrder,
            string key,
            Transform parent)
        {
            LayerOrder = layerOrder;
            Key = key;
            SelfTransform = parent;
        }

        public int LayerOrder { get; private set; }
        public string Key { get; private set; }
        public Transform SelfTransform { get; private set; }
    }

    /// <summary>
    /// Sorting orders for the tiled layers: lower values render behind higher ones within a sorting
    /// layer, so the sky sits furthest back and roads in front of the forests.
    /// </summary>
    public const int SkyLayerOrder = -105;
    public const int FarForestsLayerOrder = -104;
    public const int ForestsLayerOrder = -103;
    public const int RoadsLayerOrder = -102;

    [SerializeField]
    private Transform skyTransform;

    [SerializeField]
    private Transform farForestsTransform;

    [SerializeField]
    private Transform forestsTransform;

    [SerializeField]
    private Transform roadsTransform;

    [SerializeField]
    private Transform backgroundTransform;

    [SerializeField]
    private Transform foregroundTransform;

    [SerializeField]
    private Transform levelTransform;

    public Transform LevelTransform
    {
        get { return levelTransform; }
    }

    public Transform Sky
    {
        get { return skyTransform; }
    }

    public Transform FarForest
    {
        get { return farForestsTransform; }
    }

    public Transform Forest
    {
        get { return forestsTransform; }
    }

    /// <summary>
    /// Height of the tallest parallax sprite built so far, doubled from truncated extents; stays
    /// zero until a sprite is found.
    /// </summary>
    public int MaxHeight { get; private set; }

    public void InitCampaign(MissionInfo mission)
    {
        SetBattleResourcesScriptable resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(mission.SetId.ToString());

        List<ParallaxObject> objects = new List<ParallaxObject>();

        string skyKey = MissionsStorage.Instance.GetMissionParallax(mission.Id, MissionsStorage.ParallaxLayer.Sky);
        string farForestsKey = MissionsStorage.Instance.GetMissionParallax(mission.Id, MissionsStorage.ParallaxLayer.FarForest);
        string forestKey = MissionsStorage.Instance.GetMissionParallax(mission.Id, MissionsStorage.ParallaxLayer.Forest);
        string roadKey = MissionsStorage.Instance.GetMissionParallax(mission.Id, MissionsStorage.ParallaxLayer.Road);

        // The road layer is built in every campaign mission, but the three scenic layers below are
        // skipped in sandstorms and in PvP mode.
        objects.Add(new ParallaxObject(RoadsLayerOrder, roadKey, roadsTransform));

        if (mission.WeatherType != MissionInfo.WeatherTypes.Sandstorm &&
            GameController.Settings.Mode != GameController.Mode.PvP)
        {
            objects.Add(new ParallaxObject(SkyLayerOrder, skyKey, skyTransform));
            objects.Add(new ParallaxObject(FarForestsLayerOrder, farForestsKey, farForestsTransform));
            objects.Add(new ParallaxObject(ForestsLayerOrder, forestKey, forestsTransform));
        }

        foreach (var obj in objects)
        {
            InstantiateParallaxObject(resources, obj);
        }

        // A missing background or foreground key throws, whereas a missing parallax sprite only
        // alerts and skips that layer.
        InstantiateGroundPrefab(resources.Backgrounds, mission.BackgroundName, backgroundTransform);
        InstantiateGroundPrefab(resources.Foregrounds, mission.ForegroundName, foregroundTransform);
    }

    public void InitCornFarm()
    {
        // This set comes from a separate loader and is reached through the loaded object's
        // Resources property; it gets a road and a foreground but no background prefab.
        var resources = GameController.Instance.AssetBundleLoaderCornFarmBase.LoadBundle("cornFarm").Resources;
        ParallaxObject roads = new ParallaxObject(RoadsLayerOrder, "road", roadsTransform);
        InstantiateParallaxObject(resources, roads);
        InstantiateGroundPrefab(resources.Foregrounds, "cornFarm1", foregroundTransform);
    }

    public void InitWallMart()
    {
        SetBattleResourcesScriptable resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle("wallMart");

        ParallaxObject roads = new ParallaxObject(RoadsLayerOrder, "road", roadsTransform);
        InstantiateParallaxObject(resources, roads);
        InstantiateGroundPrefab(resources.Backgrounds, "wallMart1", backgroundTransform);
        InstantiateGroundPrefab(resources.Foregrounds, "wallMart1", foregroundTransform);
    }

    public void InitRage()
    {
        SetBattleResourcesScriptable resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle("rage");

        ParallaxObject roads = new ParallaxObject(RoadsLayerOrder, "road", roadsTransform);
        InstantiateParallaxObject(resources, roads);
        InstantiateGroundPrefab(resources.Foregrounds, "rage1", foregroundTransform);
    }

    public void InitXmas()
    {
        SetBattleResourcesScriptable resources = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle("xmas");

        List<ParallaxObject> objects = new List<ParallaxObject>();
        objects.Add(new ParallaxObject(RoadsLayerOrder, "road", roadsTransform));
        // Xmas adds only a sky layer, with the fixed key part0, behind the road.
        objects.Add(new ParallaxObject(SkyLayerOrder, "part0", skyTransform));

        foreach (var obj in objects)
        {
            InstantiateParallaxObject(resources, obj);
        }

        InstantiateGroundPrefab(resources.Backgrounds, "xmas1", backgroundTransform);
        InstantiateGroundPrefab(resources.Foregrounds, "xmas1", foregroundTransform);
    }

    private void InstantiateParallaxObject(SetBattleResourcesScriptable resources, ParallaxObject prlxObject)
    {
        // The holder is created before the sprite lookup, so an empty holder named after the
        // anchor stays in place when the key is missing.
        GameObject parent = new GameObject(prlxObject.SelfTransform.name);
        parent.transform.SetParent(prlxObject.SelfTransform, false);
        Sprite sprite = resources.Parallax.GetSprite(prlxObject.Key);
        if (sprite == null)
        {
            string error = "Parallax sprite '" + prlxObject.Key + "' was not found.";
            NativeAlert.Instance.Show(error, null, null, null, false);
            Debug.LogError(error);
            return;
        }
        // Extents are half sizes and are truncated to int before doubling: an extents.y of 10.7
        // gives a height of 20.
        if (MaxHeight <= (int)sprite.bounds.extents.y * 2)
        {
            MaxHeight = (int)sprite.bounds.extents.y * 2;
        }
        int width = (int)sprite.bounds.extents.x * 2;
        // Tiles are placed end to end from x = 0. The quotient is taken before the float cast, so
        // with integer operands a 1920 wide resolution and 200 wide tile give 9, Ceil keeps 9, and
        // one extra makes 10 tiles spanning 0 to 2000.
        for (int i = 0; i < (int)Mathf.Ceil((float)(TargetDevice.Resolution.width / width)) + 1; i++)
        {
            GameObject go = new GameObject();
            go.name = i.ToString();
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = (new Vector3(i * width, 0f, 0f));
            SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;
            // Every tile of a layer shares that layer's sorting order.
            spriteRenderer.sortingOrder = prlxObject.LayerOrder;
        }
    }

    private void InstantiateGroundPrefab(PrefabsHolder prefabsHolder, string key, Transform parent)
    {
        GameObject structure = prefabsHolder.GetPrefab(key);
        if (structure != null)
        {
            // Parenting with worldPositionStays false and then zeroing the local position puts the
            // prefab exactly at the anchor's origin.
            GameObject instance = Instantiate(structure) as GameObject;
            instance.transform.SetParent(parent, false);
            instance.transform.localPosition = Vector3.zero;
        }
        else
        {
            throw new Exception(string.Format("Ground prefab \"{0}\" not found", key));
        }
    }
}
