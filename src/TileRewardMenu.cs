/*
 * Tile-entry menu for a map cell that holds a reward. It shows the cell's reward items, a box icon
 * in the central star and claim texts. Init must receive the cell before the overridden steps run,
 * because each of them reads it. Claiming marks the cell collected, records its coordinate, gives
 * and animates the reward, then closes the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

[UsedImplicitly]
public class TileRewardMenu  : EnterTheTileMenu
{
	[SerializeField] Image centralStar;

    private Cell cell;

	public void Init(Cell cell)
	{
		this.cell = cell;

	}

	protected override void SetReward()
	{
		base.SetReward();
		if (cell.CellReward != null)
		{
			base.RewardPanel.Set(cell.CellReward, true, false);
		}

	}

	protected override void SetStars()
	{
		base.SetStars();
		Stars[1].SetActive(true);
		centralStar.sprite = MapController.Instance.SpriteHolderMissionIcons.GetSprite("boxMenu");
		centralStar.SetNativeSize();

	}

	protected override void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
	{
		// The tileIndex argument is ignored, and the image always comes from the cell's TileId.
		base.SetTileImage(cell.TileId, tilesHolder);
	}

    public override void Show()
    {
        base.Show();
        ButtonOkResourceImage.gameObject.SetActive(false);
        TextCaption.text = LocalizationManager.Instance.Get("gui.menu.tileReward.resourcesFound");
        TextName.text =  LocalizationManager.Instance.Get("gui.menu.tileReward.fuelTrack");
        TextButtonOk.text = LocalizationManager.Instance.Get("quest.claim");
    }

    protected override void OnButtonOKClicked()
	{
		// Claiming is blocked while RankStorage reports a pending reward, and the menu stays open.
		if (RankStorage.Instance.NeedTakeReward)
			return;

        cell.MarkAsRewardCollected();
		TilesStorage.Instance.CellCollection.AddCollectedRewardTileCoord(cell.Coord);

        var reward = cell.CellReward;
        reward.Give(true, true, DropManager.RandomSeed.Common);
		RewardPanel.AnimateFlyingReward(reward, null,false);

		RaiseMenuClosed();
	}

	protected override void OnToggleInfoClicked(Toggle toggle)
	{
		if (!toggle.isOn)
			return;

		var corners = new Vector3[4];
		((RectTransform)toggle.transform).GetWorldCorners(corners);

		MenuManager.Instance.Present<PutItemMenu>(m =>
		{
			m.MenuClosed += OnItemListMenuClosed;
			// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so this
			// takes the midpoint of the toggle's top edge, moves it into the menu's local space
			// and shifts it 4 units down.
			var arrowPosition = m.transform.InverseTransformPoint((corners[1] + corners[2]) / 2) + new Vector3(0, -4f, 0);
			var headerText = LocalizationManager.Instance.Get("gui.menu.putitem.caption.possibleRewards");
			var options = new PutItemMenuOptions();
            options.SetItems(cell.CellReward.Items, m.ItemsHolder);
			options.ArrowPosition = arrowPosition;
			options.HeaderText = headerText;
			
            m.Init(options);
		}, MenuManager.PresentMenuOptions.None);


	}
}
