/*
 * Visual body of a bus: its layers, door animations, front sprite and optional roof items.
 * BusPresenter calls Init after loading the skin, then SetParentForPart for each part, and
 * CreateLayerEffects once wheels exist. Awake caches the back, middle and front layers, each null
 * if the list has no such type, and prepares the door top in the open state but hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BusSkin : MonoBehaviour
{
	public List<CarLayer> Layers
	{
		get
		{
			return this.layers;
		}
	}

	public RepaintableAnimation DoorAnimation
	{
		get
		{
			return this.door;
		}
	}

	public RepaintableAnimation DoorTop
	{
		get
		{
			return this.doorTop;
		}
	}

    public SpriteRenderer SkinFront
    {
        get { return skinFront; }
    }

    public CarLayer LayerBack { get; private set; }
	public CarLayer LayerMiddle { get; private set; }
	public CarLayer LayerFront { get; private set; }
	public CarLayersEffects LayerEffects { get; private set; }
	public BusSkin.DoorTopAnimation CurrentDoorTopAnimation { get; private set; }

    private void Awake()
	{
		this.LayerBack = this.GetLayerWithType(CarLayer.LayerType.Back);
		this.LayerMiddle = this.GetLayerWithType(CarLayer.LayerType.Middle);
		this.LayerFront = this.GetLayerWithType(CarLayer.LayerType.Front);
		this.SetDoorTopAnimation(BusSkin.DoorTopAnimation.open);
	    doorTop.gameObject.SetActive(false);
    }

	/// <summary>
	/// Needs BusPresenter.Wheels set and all three layers present; any previous effects are killed
	/// first, so one set runs at a time.
	/// </summary>
	public void CreateLayerEffects()
	{
		this.CleanLayerEffects();
		this.LayerEffects = new CarLayersEffects(busPresenter.Wheels.transform, LayerBack.transform, LayerMiddle.transform, LayerFront.transform, this.transform);
	}

	private void CleanLayerEffects()
	{
		if (LayerEffects != null)
		{
			LayerEffects.Kill();
			LayerEffects = null;
		}
	}

	private void OnDestroy()
	{
	    CleanLayerEffects();
    }

	/// <summary>
	/// Roof items are created once per skin; later calls only update busPresenter. When any forced
	/// count is given, the missing ones become 0, so money 500 alone forces stamina and items to 0.
	/// </summary>
	public void Init(BusPresenter busPresenter, bool needRoofItems, int? money = null, int? stamina = null, int? items = null)
	{
		this.busPresenter = busPresenter;
		if (needRoofItems && roofItems == null)
		{
			roofItems = Instantiate<BusRoof_ItemsHolder>(roofItemsPrefab);
			roofItems.transform.SetParent(transform, false);
			if (money != null || stamina != null || items != null)
			{
				roofItems.SetupForceItems((money != null) ? money.Value : 0, (stamina != null) ? stamina.Value : 0, (items != null) ? items.Value : 0);
			}
			foreach (BusRoof_Item busRoof_Item in roofItems.Items)
			{
				this.SetParentForRoofItem(busRoof_Item);
			}
		}
	}

	/// <summary>
	/// Returns the first layer of the type, or null.
	/// </summary>
	private CarLayer GetLayerWithType(CarLayer.LayerType type)
	{
		foreach (CarLayer carLayer in this.layers)
		{
			if (carLayer.Type == type)
			{
				return carLayer;
			}
		}
		return null;
	}

	public void SetParentForRoofItem(BusRoof_Item item)
	{
		CarLayer layerWithType = this.GetLayerWithType(item.Layer);
		if (layerWithType == null)
		{
			UnityEngine.Debug.LogWarning("Not found layer for bus roof item, type: " + item.Type);
			return;
		}
		item.transform.SetParent(layerWithType.transform, false);
		// Adds the prefab root's position, so items keep their placement relative to the roof
		// holder prefab.
		item.transform.localPosition += roofItemsPrefab.transform.position;
	}

	/// <summary>
	/// Moves the part onto its layer, or onto the skin root if that layer is absent, keeping its
	/// local position, then registers it and binds it to ownedPart. Child parts on another layer
	/// are moved there the same way with denyChildCheck set, so only one level is searched;
	/// children on the part's own layer stay under it.
	/// </summary>
	public void SetParentForPart(OwnedPart ownedPart, CarPartBase part, List<CarPartBase> spawnedParts, bool denyChildCheck = false)
	{
		Transform parent = transform;
		CarLayer layerWithType = this.GetLayerWithType(part.Layer);
		if (layerWithType != null)
		{
			parent = layerWithType.transform;
		}
		Vector3 localPosition = part.transform.localPosition;
		part.transform.SetParent(parent, false);
		part.transform.localPosition = localPosition;
		spawnedParts.Add(part);
		part.Init(ownedPart);
		if (denyChildCheck)
		{
			return;
		}
	    var childs = part.GetComponentsInChildren<CarPartBase>();
	    if (childs.Length == 0)
	    {
			return;
	    }
	    foreach (var child in childs)
	    {
		    // GetComponentsInChildren includes the part itself.
		    if (child == part)
		    {
			    continue;
		    }
		    if (child.Layer != part.Layer)
		    {
			    this.SetParentForPart(ownedPart, child, spawnedParts, true);
		    }
        }
    }

	public void SetDoorTopAnimation(BusSkin.DoorTopAnimation state)
	{
	    // The first relation with the state is used; if none matches, the current state and holder
	    // stay as they were.
	    BusSkin.DoorTopStateHolderRelation doorTopStateHolderRelation = this.doorTopAnimations.FirstOrDefault((BusSkin.DoorTopStateHolderRelation c) => c.State == state);
	    if (doorTopStateHolderRelation == null)
	    {
		    UnityEngine.Debug.LogError("Not found animation for bus door top. State: " + state);
            return;
	    }
	    this.CurrentDoorTopAnimation = state;
	    this.doorTop.Init(doorTopStateHolderRelation.Holder);
    }

	[SerializeField]
	private List<CarLayer> layers;

	[SerializeField]
	private RepaintableAnimation door;

	[SerializeField]
	private RepaintableAnimation doorTop;

	[SerializeField]
	private List<BusSkin.DoorTopStateHolderRelation> doorTopAnimations;

	[SerializeField]
	private SpriteRenderer skinFront;

	[SerializeField]
	private BusRoof_ItemsHolder roofItemsPrefab;

	private BusPresenter busPresenter;

	private BusRoof_ItemsHolder roofItems;

    public enum DoorTopAnimation
	{
		idle,
		open,
		close
	}

	[Serializable]
	public class DoorTopStateHolderRelation
	{
		public BusSkin.DoorTopAnimation State
		{
			get
			{
				return this.state;
			}
		}

		public SpriteHolder Holder
		{
			get
			{
				return this.holder;
			}
		}

		[SerializeField]
		private BusSkin.DoorTopAnimation state;

		[SerializeField]
		private SpriteHolder holder;
	}
}
