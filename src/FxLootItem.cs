/*
 * Shows one looted reward as an animated box that opens on a tap, when a PvP battle ends, or after
 * a timeout. OpenTheBox may grant the reward and starts the pickup animation. That animation's
 * events then hide the button, spawn the earned-item label with a sound, and finally fade the
 * icon, raise Opened and destroy the object.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[SelectionBase]
public class FxLootItem : MonoBehaviour
{
	[SerializeField] private Button button;
	[SerializeField] private SpriteRenderer icon;
	[SerializeField] private Animator animator;
	[SerializeField] private AnimationEventHandler animationHandler;
	[SerializeField] private FxEarnedItem earnedItemIcon;
	[SerializeField] private SpriteRenderer lighting;

	private CollectableItem item;
	private CarPartId carPart;
	private PaintManager.Paint paint = PaintManager.Paint.none;
	private InGameCurrencies currency = InGameCurrencies.None;

	private float started;
	private float timeToAutoPick = 2f;
	private bool giveItemOnOpen;
	private bool isAlreadyOpened;
	private int itemCount;
	private int handlerCount;

	
	/// <summary>
	/// Starts with an empty handler so OnFadeCompleted can invoke it even when nothing has
	/// subscribed.
	/// </summary>
	public event Action Opened = () => { };

	
	public void Init(object item, int itemCount, float timeToAutoPick, bool giveItemOnOpen)
	{
		this.itemCount = itemCount;
		this.timeToAutoPick = timeToAutoPick;
		this.giveItemOnOpen = giveItemOnOpen;
		
		// Exactly one of item, carPart or paint is set, chosen by runtime type; any other object
		// leaves all three at their defaults.
		if (item is CollectableItem)
			this.item = (CollectableItem) item;
		else if (item is CarPartId)
			carPart = (CarPartId) item;
		else if (item is PaintManager.Paint)
			paint = (PaintManager.Paint) item;

		// Paints, and car parts whose info lookup returns null, fall back to CommonItem for the
		// glow sprite.
		ItemType itemType = ItemType.CommonItem;
		if (this.item != null)
			itemType = this.item.Type;
		else if (carPart != CarPartId.none)
		{
			CarPartsManager.CarPartInfo info;
			info = CarPartsManager.Instance.GetCarPartInfo(carPart, true);
			
			if (info != null)
				itemType = info.Type;
		}
		lighting.sprite = Game.Instance.LightsStorage.Get(itemType);
		
		if (GameController.Settings.Mode == GameController.Mode.PvP)
			GameController.Instance.BattleEnded += OnBattleEnded;
	}

	private void OnBattleEnded()
	{
		GameController.Instance.BattleEnded -= OnBattleEnded;
		OpenTheBox();
	}

	private void Awake()
	{
		isAlreadyOpened = false;
		started = Time.fixedTime;
		// Disabled so the animator advances only through the manual Update calls in FixedUpdate,
		// one fixed time step at a time.
		animator.enabled = false;
		animator.Play("start_items", 0, 0);
	}
	
	private void Start()
	{
		button.onClick.AddListener(OpenTheBox);
	}
	
	private void FixedUpdate()
	{
		animator.Update(Time.fixedDeltaTime);
		if (Time.fixedTime >= started + timeToAutoPick)
			OpenTheBox();
	}
	
	public void OpenTheBox()
	{
		// Tap, battle end and timeout can all reach here; the flag lets only the first call act.
		if (isAlreadyOpened)
			return;

		isAlreadyOpened = true;

		if (giveItemOnOpen)
		{
			var reward = new QuestReward();
			reward.Items[item] = itemCount;
			reward.Give(false, true, DropManager.RandomSeed.Common);
		}

		animator.Play("start_items_pickup");
		// The callback is attached only now, so animation events are routed here only after the
		// box is opened.
		animationHandler.AnimationEvent = OnAnimationEvent;
	}

	private void OnAnimationEvent()
	{
		handlerCount++;
		// Events 1 and 2 drive the pickup steps; the third and any later event start the fade.
		if(handlerCount <= 2)
			OnItemPickupTriggered(handlerCount);
		else
			OnItemPickupCompleted();
	}

	private void OnItemPickupTriggered(int handlerCount)
	{
		switch (handlerCount)
		{
			case 1:
				button.gameObject.SetActive(false);
				break;
			case 2:
				var instance = Instantiate(earnedItemIcon);
				var point = icon.transform.position;
				point.y += 56;
				point.z -= 0.01f;
				instance.transform.position = point;
				instance.ItemName = GetItemName();
				instance.ItemCount = itemCount;
				instance.CrackLifeTime = 700;
				instance.HidingLifeTime = 300;
				
				SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.DoLoot());
				break;
		}
	}

	private string GetItemName()
	{
		if (item != null)
			return item.Id;
		if (carPart != CarPartId.none)
			return carPart.ToString();
		if (paint != PaintManager.Paint.none)
			return PaintManager.SpriteName(paint);
		if (currency != InGameCurrencies.None)
			return currency.ToString().ToLowerInvariant();
		Debug.LogError("FxLootItem: cant get sprite, loot type undefined", this);
		return string.Empty;
	}

	private void OnItemPickupCompleted()
	{	
		// Tweens the icon to transparent white over 0.3 seconds before notifying listeners and
		// destroying the object.
		DOTween.To(() => icon.color, c => icon.color = c, new Color32(255,255,255,0), 0.3f).OnComplete(OnFadeCompleted);
	}

	private void OnFadeCompleted()
	{
		Opened();
		Destroy(gameObject);
	}
}
