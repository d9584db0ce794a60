/*
 * A slot on the bus upgrade screen that shows either the current paint or the part fitted in one
 * of the slot's positions, and lets the player change it. Setup stores the slot type, ID, position
 * IDs and viewport and hooks the base-class click events; InitBusButton then reads bus, paint and
 * part state to choose the item and the empty look. A click opens a PutItemMenu, except on a
 * filled removable-part slot, where it removes the part directly. A selection equips the part or
 * paint and raises events, and closing the menu unhooks it and releases the held button. Setup
 * must run before InitBusButton and the click handlers, which use the stored positions and
 * viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BusSlotButton : UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper>
{
	public enum ButtonType
	{
		None,
		Paint,
		Shield,
		Step,
		Tube,
		Wheel,
		TopPipe
	}

	[SerializeField]
	private SpriteHolder paintHolder;

	[SerializeField]
	private SpriteHolder carParts;

	[SerializeField]
	private UnityEngine.UI.Image notification;

	[SerializeField]
	private BusUpgradeScriptable scriptable;

	private ButtonType buttonType;

	private string slotID;

	private int[] availablePositionIDs;

	/// <summary>
	/// Added to the arrow position after it is converted into the PutItemMenu's local space.
	/// </summary>
	private static readonly Vector3 PutItemMenuOffset = new Vector3(18f, 28f, 0f);

	private RectTransform viewport;

	private BusSlotButtonShieldPanel shieldPanel;

	public event Action BusRepainted = delegate
	{
	};

	public event Action<OwnedPart, bool> PartRemoved = delegate
	{
	};

	public event Action<OwnedPart> PartPlaced = delegate
	{
	};

	public event Action OpeningPutItemMenu = delegate
	{
	};

	public string SlotID => slotID;

	/// <summary>
	/// The first non-null part found by walking the slot's positions in order on the current bus,
	/// or null when nothing is fitted.
	/// </summary>
	private OwnedPart CurrentPart => (from partId in availablePositionIDs
		select CarPartsManager.Instance.GetPartInPosition(BusManager.Instance.CurrentBus, partId)).FirstOrDefault((OwnedPart part) => part != null);

	/// <summary>
	/// Paint uses PaintManager's sprite name; part types use the CarPartId name of the held item.
	/// </summary>
	protected override string GetSpriteName()
	{
		switch (buttonType)
		{
		case ButtonType.Paint:
			return PaintManager.SpriteName(base.Item.Paint);
		case ButtonType.Shield:
		case ButtonType.Step:
		case ButtonType.Tube:
		case ButtonType.Wheel:
		case ButtonType.TopPipe:
			return base.Item.Part.ToString();
		default:
			return base.GetSpriteName();
		}
	}

	protected override Sprite GetSpriteForEmptyItem()
	{
		return scriptable.GetEmptyButtonSprite(buttonType);
	}

	protected override Sprite GetSpriteForHoldEmptyItem()
	{
		return scriptable.GetEmptyButtonSprite(buttonType, isHold: true);
	}

	public void Setup(BusManager.Slot slot, RectTransform viewport)
	{
		buttonType = slot.ButtonType;
		slotID = slot.ID;
		availablePositionIDs = slot.AvailablePositionIDs;
		this.viewport = viewport;
		ClickedItem += OnSlotWithItemClicked;
		ClickedEmpty += OnEmptySlotClicked;
	}

	public void InitBusButton()
	{
		notification.gameObject.SetActive(value: false);
		bool isUnlocked = BusManager.Instance.GetSlot(slotID).IsUnlocked;
		base.gameObject.SetActive(isUnlocked);
		if (!isUnlocked)
		{
			return;
		}
		// A paint slot always gets an item; the part types get one only when a part is fitted.
		PutItemPanel.CollectableItemsWrapper obj = null;
		SpriteHolder holder = null;
		bool isEmpty = false;
		switch (buttonType)
		{
		case ButtonType.Paint:
			InitSpriteStateForBtnWithItem = true;
			obj = new PutItemPanel.CollectableItemsWrapper(PaintManager.Instance.Current, 1, paintHolder);
			holder = paintHolder;
			isEmpty = false;
			notification.gameObject.SetActive(PaintManager.Instance.HaveNewPaint);
			break;
		case ButtonType.Shield:
		case ButtonType.Step:
		case ButtonType.Tube:
		case ButtonType.Wheel:
		case ButtonType.TopPipe:
		{
			InitSpriteStateForBtnWithItem = buttonType == ButtonType.Wheel;
			OwnedPart currentPart = CurrentPart;
			if (currentPart != null)
			{
				obj = new PutItemPanel.CollectableItemsWrapper(currentPart.Id, 1, carParts);
			}
			holder = carParts;
			IEnumerable<CarPartId> source = FindFreeSuitablePartsID();
			bool num = source.Any();
			// isEmpty is true only when nothing is fitted and at least one free suitable part
			// exists. With nothing fitted and no free parts, obj stays null and isEmpty false.
			isEmpty = ((currentPart == null) ? num : false);
			break;
		}
		}
		Init(holder);
		SetItem(obj, isEmpty);
		CheckShieldPanel();
	}

	public void SetNewParts(List<OwnedPart> parts)
	{
		// For paint the notification is driven by HaveNewPaint in InitBusButton instead.
		if (buttonType != ButtonType.Paint)
		{
			notification.gameObject.SetActive(parts.Count > 0);
		}
	}

	private bool IsPositionForCategory(int positionID, CarPartCategory category)
	{
		return CarPartPositionsStorage.Default.GetPosition(positionID).Category == category;
	}

	private int GetPositionForPlacePart(OwnedPart part)
	{
		// Picks the first position of the part's category with no part on the current bus. First
		// throws InvalidOperationException if none is free.
		return availablePositionIDs.Where((int positionID) => IsPositionForCategory(positionID, part.Category)).First((int positionID) => CarPartsManager.Instance.GetPartInPosition(BusManager.Instance.CurrentBus, positionID) == null);
	}

	private IEnumerable<CarPartId> FindFreeSuitablePartsID()
	{
		// Free parts whose category matches at least one of the slot's positions.
		return from part in CarPartsManager.Instance.GetFreeParts()
		where availablePositionIDs.Any((int positionID) => IsPositionForCategory(positionID, part.Category))
		select part.Id;
	}

	private bool IsRewardSuitableForSlot(QuestReward reward)
	{
		// Returns true at the first reward part whose category fits any position; an empty list
		// gives false.
		foreach (CarPartId carPart in reward.CarPartsList)
		{
			CarPartCategory category = CarPartsManager.GetCategory(carPart);
			if (availablePositionIDs.Any((int positionID) => IsPositionForCategory(positionID, category)))
			{
				return true;
			}
		}
		return false;
	}

	public IEnumerable<CarPartId> FindAllSuitableOwnedPartsIDs()
	{
		// Unlike FindFreeSuitablePartsID, this is not limited to free parts; the wheel menu uses
		// it so the fitted wheel can appear and be preselected.
		return from part in CarPartsManager.Instance.GetOwnedParts((OwnedPart part) => availablePositionIDs.Any((int positionID) => IsPositionForCategory(positionID, part.Category)))
		select part.Id;
	}

	private void OnEmptySlotClicked(UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper> slot)
	{
		switch (buttonType)
		{
		// Paint and wheel slots are set up to always hold an item, so an empty click on them is
		// treated as an error.
		case ButtonType.Paint:
		case ButtonType.Wheel:
			throw new Exception(buttonType + " slot can't be empty");
		case ButtonType.Shield:
		case ButtonType.Step:
		case ButtonType.Tube:
		case ButtonType.TopPipe:
			// Clicks are ignored when the button's centre is outside the viewport margins.
			if (IsButtonOnScreen())
			{
				HoldEmptyButton();
				SetNewPartsShowed();
				this.OpeningPutItemMenu();
				// The menu is configured in the callback; the handlers attached here are removed
				// again in OnPutItemMenuClosed.
				MenuManager.Instance.Present<PutItemMenu>(delegate(PutItemMenu m)
				{
					PutItemMenuOptions putItemMenuOptions = new PutItemMenuOptions();
					putItemMenuOptions.SetParts(FindFreeSuitablePartsID(), m.CarPartsHolder);
					putItemMenuOptions.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
					putItemMenuOptions.IsRewardSuitable = IsRewardSuitableForSlot;
					putItemMenuOptions.DenyTimeBoxButton = true;
					PutItemMenuOptions data = putItemMenuOptions;
					m.Init(data);
					m.MenuClosed += OnPutItemMenuClosed;
					m.ItemSelected += OnPutItemMenuItemSelected;
				});
			}
			break;
		}
	}

	private void CheckShieldPanel()
	{
		if (buttonType != ButtonType.Shield)
		{
			return;
		}
		OwnedPart currentPart = CurrentPart;
		// No fitted part or a shield value of 0 hides the panel. The panel is created once, then
		// reused.
		if (currentPart == null || currentPart.Info.Shield == 0)
		{
			if (shieldPanel != null)
			{
				shieldPanel.gameObject.SetActive(value: false);
			}
			return;
		}
		if (shieldPanel == null)
		{
			shieldPanel = scriptable.CreateShieldPanel(ButtonWithItem.transform);
		}
		shieldPanel.gameObject.SetActive(value: true);
		// Example: a shield value of 5 shows "+5".
		shieldPanel.UpdateValue("+" + currentPart.Info.Shield);
	}

	private void SetNewPartsShowed()
	{
		notification.gameObject.SetActive(value: false);
		// Parts are marked as seen one by one, and the red mark refresh is raised only if at least
		// one was new.
		List<OwnedPart> list = BusManager.Instance.GetNewPartsInSlot(SlotID).ToList();
		if (list.Count >= 1)
		{
			foreach (OwnedPart item in list)
			{
				item.RenoveNew();
			}
			BusManager.Instance.RaiseRequireRedMarkRefresh();
		}
	}

	private void OnSlotWithItemClicked(UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper> slot)
	{
		switch (buttonType)
		{
		// A filled wheel slot reopens the menu with every suitable owned part listed and the
		// current one marked selected.
		case ButtonType.Wheel:
			if (IsButtonOnScreen())
			{
				HoldItemButton();
				SetNewPartsShowed();
				this.OpeningPutItemMenu();
				MenuManager.Instance.Present<PutItemMenu>(delegate(PutItemMenu m)
				{
					PutItemMenuOptions putItemMenuOptions = new PutItemMenuOptions();
					putItemMenuOptions.SetParts(FindAllSuitableOwnedPartsIDs(), m.CarPartsHolder);
					putItemMenuOptions.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
					putItemMenuOptions.IsSelected = (PutItemPanel.CollectableItemsWrapper c) => c.Part == base.Item.Part;
					PutItemMenuOptions data = putItemMenuOptions;
					m.Init(data);
					m.MenuClosed += OnPutItemMenuClosed;
					m.ItemSelected += OnPutItemMenuItemSelected;
				});
			}
			break;
		case ButtonType.Paint:
			if (IsButtonOnScreen())
			{
				HoldItemButton();
				// The new-paint flag and notification are cleared before the menu opens.
				PaintManager.Instance.HaveNewPaint = false;
				notification.gameObject.SetActive(value: false);
				BusManager.Instance.RaiseRequireRedMarkRefresh();
				this.OpeningPutItemMenu();
				MenuManager.Instance.Present<PutItemMenu>(delegate(PutItemMenu m)
				{
					PutItemMenuOptions putItemMenuOptions = new PutItemMenuOptions();
					putItemMenuOptions.SetPaints(m.PaintsHolder);
					putItemMenuOptions.ArrowPosition = m.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
					PutItemMenuOptions data = putItemMenuOptions;
					m.Init(data);
					m.MenuClosed += OnPutItemMenuClosed;
					m.ItemSelected += OnPutItemMenuItemSelected;
				});
			}
			break;
		// A filled removable-part slot removes its part at once, without a menu, and flags the PVP
		// deck to be sent.
		case ButtonType.Shield:
		case ButtonType.Step:
		case ButtonType.Tube:
		case ButtonType.TopPipe:
		{
			OwnedPart currentPart = CurrentPart;
			if (currentPart == null)
			{
				throw new Exception("Button with item clicked, but part not found. Button type: " + buttonType);
			}
			currentPart.SetNoCar();
			this.PartRemoved(currentPart, arg2: false);
			PVPManager.Instance.NeedSendDeck = true;
			break;
		}
		}
	}

	private void OnPutItemMenuItemSelected(PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper selected, UnityEngine.UI.Image image)
	{
		switch (buttonType)
		{
		case ButtonType.Paint:
			if (PaintManager.Instance.Current != selected.Paint)
			{
				PaintManager.Instance.Current = selected.Paint;
				this.BusRepainted();
				InitBusButton();
			}
			break;
		case ButtonType.Wheel:
			// The old wheel is taken off first, which frees its position so
			// GetPositionForPlacePart can find one for the new wheel. PartRemoved gets true here,
			// versus false for a direct removal.
			if (base.Item.Part != selected.Part)
			{
				OwnedPart currentPart = CurrentPart;
				if (currentPart == null)
				{
					throw new Exception("Wheel. Button with item clicked, but part not found. Button type: " + buttonType);
				}
				currentPart.SetNoCar();
				this.PartRemoved(currentPart, arg2: true);
				OwnedPart freeOwnedPart2 = CarPartsManager.Instance.GetFreeOwnedPart(selected.Part);
				if (freeOwnedPart2 == null)
				{
					throw new Exception("Wheel. Part clicked but actualy not found: " + selected.Part);
				}
				CarPartsManager.Instance.EquipPart(BusManager.Instance.CurrentBus, freeOwnedPart2, GetPositionForPlacePart(freeOwnedPart2));
				this.PartPlaced(freeOwnedPart2);
			}
			break;
		case ButtonType.Shield:
		case ButtonType.Step:
		case ButtonType.Tube:
		case ButtonType.TopPipe:
			// A null Item means the slot is empty, so any selection is equipped.
			if (base.Item == null || base.Item.Part != selected.Part)
			{
				OwnedPart freeOwnedPart = CarPartsManager.Instance.GetFreeOwnedPart(selected.Part);
				if (freeOwnedPart == null)
				{
					throw new Exception("Part clicked but actualy not found: " + selected.Part);
				}
				CarPartsManager.Instance.EquipPart(BusManager.Instance.CurrentBus, freeOwnedPart, GetPositionForPlacePart(freeOwnedPart));
				this.PartPlaced(freeOwnedPart);
			}
			break;
		}
		// Closing is raised after every selection, even when nothing changed, so
		// OnPutItemMenuClosed always unhooks and releases.
		putItemMenu.RaiseMenuClosed();
	}

	private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
	{
		PutItemMenu putItemMenu = (PutItemMenu)commonMenu;
		putItemMenu.MenuClosed -= OnPutItemMenuClosed;
		putItemMenu.ItemSelected -= OnPutItemMenuItemSelected;
		// Paint and wheel held the item button and the other types held the empty button, so the
		// matching release is called.
		switch (buttonType)
		{
		case ButtonType.Paint:
		case ButtonType.Wheel:
			ReleaseItemButton();
			break;
		case ButtonType.Shield:
		case ButtonType.Step:
		case ButtonType.Tube:
		case ButtonType.TopPipe:
			ReleaseEmptyButton();
			break;
		}
	}

	private bool IsButtonOnScreen()
	{
		RectTransform rectTransform = (RectTransform)base.transform;
		// The viewport's left and right edges in world x.
		float x = viewport.TransformPoint(viewport.rect.xMin, 0f, 0f).x;
		float x2 = viewport.TransformPoint(viewport.rect.xMax, 0f, 0f).x;
		float x3 = rectTransform.TransformPoint(rectTransform.rect.center).x;
		float num = 12f;
		// Example: with edges at 0 and 300 and the 12 margin, a centre at 150 passes and a centre
		// at 10 fails.
		return x + num < x3 && x3 < x2 - num;
	}
}
