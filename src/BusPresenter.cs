/*
 * Builds and owns the on-screen bus: a skin loaded for a paint, the car parts placed on the skin's
 * layers, and a shadow sprite. Create instantiates the prefab, then SpawnBus loads the skin before
 * any part, because SpawnPart parents parts through the skin and the wheels feed the skin's layer
 * effects. SqueezeBus then respaces the depth of every child. Part bundles requested while
 * spawning are tracked by id so they can be cancelled on respawn or destroy, and the skin is
 * unloaded under the paint it was loaded with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BusPresenter : MonoBehaviour
{
    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check;
    /// SpawnBus forwards the skin's door callbacks into them.
    /// </summary>
    public event Action<RepaintableAnimation> DoorAnimationEvent = animation =>
    {
    };

    public event Action DoorTopLastFrameReached = () =>
    {
    };

#pragma warning disable 0649
	[SerializeField]
	private Sprite shadowSprite;
#pragma warning restore 0649

	public BusSkin Skin
	{
		get
		{
			return skin;
		}
	}

	public CarPartWheels Wheels
	{
		get
		{
			return wheels;
		}
	}

	public float ShadowZ { get; set; }

	/// <summary>
	/// Flattens the Smokes of every spawned part, skipping parts whose Smokes is null.
	/// </summary>
	public IEnumerable<CarPartSmoke> SmokeByParts
	{
		get
		{
			return spawnedParts.Where((CarPartBase p) => p.Smokes != null).SelectMany((CarPartBase p) => p.Smokes);
		}
	}

	/// <summary>
	/// PaintManager.Paint.none stands for the player's current paint. The bus is spawned with the
	/// given parts or, if parts is null, with the player's equipped parts, and is squeezed before
	/// it is returned.
	/// </summary>
	public static BusPresenter Create(BusPresenter prefab, float shadowZ = 7f, PaintManager.Paint paint = PaintManager.Paint.none, List<OwnedPart> parts = null, int? money = default(int?), int? stamina = default(int?), int? items = default(int?))
	{
		if (paint == PaintManager.Paint.none)
		{
			paint = PaintManager.Instance.Current;
		}
		BusPresenter busPresenter = Instantiate<BusPresenter>(prefab);
		busPresenter.ShadowZ = shadowZ;
		busPresenter.SpawnBus(paint, parts, money, stamina, items);
		busPresenter.SqueezeBus();
		return busPresenter;
	}

	/// <summary>
	/// An opponent's bus: the given paint and parts. The seeds choose the skin's random details
	/// (skin variant, number plates, plate colour); they come from the opponent's name, so the bus
	/// looks the same on every client, and are kept here for the skin to use.
	/// </summary>
	public static BusPresenter Create(BusPresenter prefab, PaintManager.Paint paint, List<OwnedPart> partsDescriptions, int skinSeed, int numPlatesSeed, int plateColorSeed)
	{
		BusPresenter busPresenter = Create(prefab, paint: paint, parts: partsDescriptions);
		busPresenter.SkinSeed = skinSeed;
		busPresenter.NumPlatesSeed = numPlatesSeed;
		busPresenter.PlateColorSeed = plateColorSeed;
		return busPresenter;
	}

	public int SkinSeed { get; private set; }
	public int NumPlatesSeed { get; private set; }
	public int PlateColorSeed { get; private set; }

	/// <summary>
	/// Releases the skin under the paint it was loaded with, then cancels part requests;
	/// partsLoadedByBundle is null if no parts were ever spawned.
	/// </summary>
	private void OnDestroy()
	{
        BusManager.Instance.UnloadSkin(currentLoadedPaint);

        if (partsLoadedByBundle == null)
        {
            Debug.LogWarning("wtf? partsLoadedByBundle = null !");

            return;
        }

        CancelRequestedParts();
	}

	/// <summary>
	/// Cancels the bundle request of every part spawned so far.
	/// </summary>
	private void CancelRequestedParts()
	{
        foreach (var part in partsLoadedByBundle)
        {
            // Parts were requested by the ToString of their id, so the same key cancels them.
            BusManager.Instance.CancelRequestPart(part.ToString());
        }
	}

	public void SpawnBus(PaintManager.Paint paint, IEnumerable<OwnedPart> pvpParts = null, int? money = default(int?), int? stamina = default(int?), int? items = default(int?))
	{
		// Any earlier skin is destroyed and unloaded first, so each presenter keeps one skin
		// loaded.
		if (skin != null)
		{
			Destroy(skin.gameObject);
			BusManager.Instance.UnloadSkin(currentLoadedPaint);
		}
		Game.Instance.UnloadUnusedAssetsInNextFrame();
		skin = BusManager.Instance.LoadSkin(currentLoadedPaint = paint);
        // Roof items are wanted for the player's own bus (pvpParts null) or when any forced count
        // is given.
        skin.Init(this, pvpParts == null || money != null || stamina != null || items != null, money, stamina, items);
		skin.transform.SetParent(transform, false);
		skin.DoorAnimation.OnAnimationEvent += delegate (RepaintableAnimation animation)
		{
			DoorAnimationEvent(animation);
		};
		skin.DoorTop.LastFrameReached += delegate ()
		{
			DoorTopLastFrameReached();
		};
		// With no pvpParts the player's equipped parts are spawned and wheels are required;
		// otherwise old parts are destroyed, pending requests cancelled and the given parts
		// spawned.
		if (pvpParts == null)
		{
			SpawnAllParts();
		}
		else
		{
			foreach (CarPartBase carPartBase in spawnedParts)
			{
				Destroy(carPartBase.gameObject);
			}
			spawnedParts.Clear();
			wheels = null;

		    if (partsLoadedByBundle != null)
		    {
		        CancelRequestedParts();
		    }
		    partsLoadedByBundle = new HashSet<CarPartId>();
		    foreach (OwnedPart pvpPart in pvpParts)
		    {
		        SpawnPart(pvpPart);
		    }
		}
		if (busShadow != null)
		{
			Destroy(busShadow.gameObject);
		}
		GameObject gameObject = new GameObject("BusShadow");
		busShadow = gameObject.AddComponent<SpriteRenderer>();
		busShadow.sprite = shadowSprite;
        gameObject.transform.SetParent(transform, false);
        // The shadow is rebuilt on each spawn at a fixed local offset, with ShadowZ as its depth.
        gameObject.transform.localPosition = new Vector3(-151f, -69f, ShadowZ);
	}

	public void SpawnPart(OwnedPart part)
	{
		// A part with PositionID -1 or with an unknown slot is taken off the car via SetNoCar and
		// not spawned.
		if (part.PositionID == -1)
		{
			Debug.LogError("Detected car part without slot. Unexpected situation. Part will be removed from car. Part: " + part.Id, this);
			part.SetNoCar();
			return;
		}
		CarPartPosition position = CarPartPositionsStorage.Default.GetPosition(part.PositionID);
		if (position == null)
		{
			Debug.LogError(string.Concat(new object[]
			{
				"Can't place part, because slot not found. Part will be removed from car and slot. Slot id: ",
				part.PositionID,
				"; Part: ",
				part.Id
			}));
			part.SetNoCar();
			return;
		}
		CarPartBase component = Instantiate<GameObject>(BusManager.Instance.RequestPart(part.Id.ToString())).GetComponent<CarPartBase>();
		// Recorded so OnDestroy or the next spawn can cancel the bundle request.
		partsLoadedByBundle.Add(part.Id);

	    component.Died += OnPartDied;
		skin.SetParentForPart(part, component, spawnedParts, false);
		// Depth is the slot id over 100 plus one unit toward the camera; it is added, together
		// with the slot's x and y, to the prefab's own local position. Example: slot id 12 at (40,
		// 10) adds (40, 10, -1.12).
		Vector3 vector = new Vector3(0f, 0f, (float)(-(float)position.Id) / 100f);
		Vector3 vector2 = Vector3.back * 1f;
		component.transform.localPosition += new Vector3(position.Coords.x, position.Coords.y, 0f) + vector2 + vector;
		// Wheels are kept for the layer effects, which are rebuilt from them right away.
		if (part.Category == CarPartCategory.BusWheels)
		{
            wheels = component as CarPartWheels;
            skin.CreateLayerEffects();
		}
	}

	public void RemovePart(OwnedPart ownedPart)
	{
		// Matches by OwnedPart, so child parts that SetParentForPart placed on other layers under
		// the same OwnedPart are removed too.
		List<CarPartBase> list = spawnedParts.Where((CarPartBase p) => p.OwnedPart == ownedPart).ToList<CarPartBase>();
		foreach (CarPartBase carPartBase in list)
		{
			spawnedParts.Remove(carPartBase);
			if (wheels == carPartBase)
			{
				wheels = null;
			}
			Destroy(carPartBase.gameObject);
		}
	}

	private void SpawnAllParts()
	{
		CarId currentBus = BusManager.Instance.CurrentBus;

		// Parts without a slot are equipped into free positions before the equipped list is read.
		CarPartsManager.Instance.EquipPartsWithoutPosition(currentBus, CarPartPositionsStorage.Default.Positions);
	    IEnumerable<OwnedPart> equippedParts = CarPartsManager.Instance.GetEquippedParts(currentBus);

	    foreach (CarPartBase carPartBase in spawnedParts)
		{
			Destroy(carPartBase.gameObject);
		}
		spawnedParts.Clear();
		wheels = null;

	    if (partsLoadedByBundle != null)
	    {
	        CancelRequestedParts();
	    }
	    partsLoadedByBundle = new HashSet<CarPartId>();
		foreach (OwnedPart ownedPart in equippedParts)
		{
			SpawnPart(ownedPart);
		}

    	// A player's bus must have wheels; without them the layer effects cannot be built.
    	if (wheels == null)
		{
			throw new Exception("BusPresenter.SpawnAllParts(): wheels not found");
		}
	}

	private void OnPartDied(CarPartBase part)
	{
		// Only drops the part from the list; its GameObject is not destroyed here.
		spawnedParts.Remove(part);
	}

	public void SqueezeBus()
	{
        SqueezeChilds(skin.transform);
        Skin.CreateLayerEffects();
    }

    /// <summary>
    /// Gives every transform under t, t included, a new world z in the same order but spaced 0.1
    /// apart, starting 0.1 above t's z. Example: t at z 0 with children at 5, -2 and 3 sorts to -2,
    /// 0, 3, 5 and becomes 0.1, 0.2, 0.3, 0.4. The values come from a snapshot taken first and are
    /// then set in a breadth-first walk.
    /// </summary>
    void SqueezeChilds(Transform t)
	{
		float num = t.position.z;
	    IOrderedEnumerable<Transform> source = from c in t.GetComponentsInChildren<Transform>(true) orderby c.position.z select c;
        Dictionary<Transform, float> dictionary = source.Select((Transform c) => new
        {
            transform = c,
            pos = num += 0.1f
        }).ToDictionary(k => k.transform, k => k.pos);
		List<Transform> list = new List<Transform>();
        list.Add(t);
        while (list.Count > 0)
        {
			Transform transform = list[0];
            list.RemoveAt(0);

		    List<Transform> tmp = new List<Transform>();
			foreach (object obj in transform)
			{
				Transform item = (Transform)obj;
			    tmp.Add(item);
			}
		    list = new List<Transform>(list.Concat(tmp));

            // A transform missing from the snapshot is logged and keeps its z.
            if (dictionary.ContainsKey(transform))
            {
                Vector3 position = transform.position;
                position.z = dictionary[transform];
                transform.position = position;
            }
            else
            {
                Debug.LogError("Failed to find needed transform! Object name: " + transform.gameObject.name, transform);
            }
		}
	}

	/// <summary>
	/// Returns null rather than an empty queue when no window has HP; otherwise windows come out
	/// highest PositionID first, so slots 3, 7, 5 dequeue as 7, 5, 3.
	/// </summary>
	public Queue<CarPartBase> GetWindowsForMakeDamage()
	{
		IEnumerable<CarPartBase> source = from p in spawnedParts
			where p.Category == CarPartCategory.Window && p.HP != null
			select p;
		if (source.Count<CarPartBase>() < 1)
		{
			return null;
		}
		source = from c in source
			orderby c.OwnedPart.PositionID descending
			select c;
		return new Queue<CarPartBase>(source);
	}

	private BusSkin skin;

	private CarPartWheels wheels;

	private SpriteRenderer busShadow;

	private List<CarPartBase> spawnedParts = new List<CarPartBase>();

	private PaintManager.Paint currentLoadedPaint;

	/// <summary>
	/// Null until the first spawn, then the ids of the parts requested from bundles.
	/// </summary>
	private HashSet<CarPartId> partsLoadedByBundle;
}
