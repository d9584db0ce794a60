/*
 * Plays the flying-icon animations for a QuestReward and signals when they have finished.
 * AnimateReward handles the reward's parts in a fixed order: currencies, experience, stamina, shop
 * boxes, paints, car parts, items, buffs and units. For each part it asks the optional delegate
 * for start and end positions through GetPositions, then passes the part to MenuManager's
 * FlyingMoney along with one shared step callback. A counter starts at one, rises before each
 * counted animation and falls in each completion callback, so completeCallback runs only after
 * every counted animation and the final explicit decrement.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The paint, car part, item and buff sprites are each looked up by name or id in one of the four
/// serialized sprite holders.
/// </summary>
public class FlyingRewardAnimator : ScriptableObject
{
	public delegate void CurrencyStepCompletedCallback(InGameCurrencies currency, int amountInStep);
	public delegate void GetPositionsDelegate(RewardType rewardType, Positions positions);

	[SerializeField] private SpriteHolder spriteHolderItems;
	[SerializeField] private SpriteHolder spriteHolderCarParts;
	[SerializeField] private SpriteHolder spriteHolderBuffs;
	[SerializeField] private SpriteHolder spriteHolderPaints;

    /// <summary>
    /// One Positions instance is reused by every GetPositions call, so each step reads
    /// StartPosition and EndPosition right after its own call. Reset only nulls the properties, so
    /// position objects already passed to FlyingMoney are not affected.
    /// </summary>
    private Positions positions = new Positions();

	/// <summary>
	/// Only Coins and Prem map to a reward type; any other currency throws.
	/// </summary>
	static RewardType GetRewardTypeFromCurrency(InGameCurrencies type)
	{
		switch (type)
		{
			case InGameCurrencies.Coins:
				return RewardType.Coins;
			case InGameCurrencies.Prem:
				return RewardType.Prem;
			default:
				throw new System.Exception();
		}
	}

	/// <summary>
	/// Only Shop_Box1 and LegBox have a reward type; any other box value throws.
	/// </summary>
	static RewardType GetRewardTypeFromShopBox(Shop.Box boxType)
	{
		switch (boxType)
		{
			case Shop.Box.Shop_Box1:
			    return RewardType.ShopBox1;
			case Shop.Box.LegBox:
				return RewardType.LegBox;
			default:
				throw new System.Exception();
		}
	}

	public static Shop.Box GetShopBoxFromRewardType(RewardType type)
	{
		switch (type)
		{
			case RewardType.ShopBox1:
			    return Shop.Box.Shop_Box1;
			case RewardType.LegBox:
				return Shop.Box.LegBox;
			default:
				throw new System.Exception();
		}
	}

    public void AnimateReward(
		QuestReward reward,
		GetPositionsDelegate getPositions = null,
		System.Action completeCallback = null,
		FlyingMoney.Options options = FlyingMoney.Options.None,
		CurrencyStepCompletedCallback currencyStepCompleteCallback = null,
		bool shiftItemsDestPosDown = false
	)
    {
		int completedStepsCounter = 1 ;// initial positive balance value prevents premature end flying counter (RewardType.Stamina maybe zero!)
		// Every counted animation shares this callback, and completeCallback fires on the call
		// that brings the counter to zero.
		System.Action onStepComplete = () =>
        {
            completedStepsCounter--;
			if (completedStepsCounter == 0 && completeCallback != null)
				completeCallback();
		};

		foreach (var currency in MoneyManager.Instance.VisibleCurrenciesExceptSpins)
        {
			// анимация коинов
            RewardType rewardType = GetRewardTypeFromCurrency(currency);
            // Each visible currency gets its own positions and one counted step, with its amount
            // taken from reward.Currencies.
            GetPositions(rewardType, getPositions, positions);
            completedStepsCounter++;

            FlyingMoney.AnimationStepCompletedCallback onStepCompleted = null;
            if (currencyStepCompleteCallback != null)
            {
                // The lambda captures the foreach variable, which C# gives a fresh copy per
                // iteration, so each per-amount callback reports its own currency.
                onStepCompleted = (int amount) => { currencyStepCompleteCallback(currency, amount); };
            }

            MenuManager.Instance.FlyingMoney.AnimateCurrency(
						positions.StartPosition,
						positions.EndPosition,
						reward.Currencies[currency],
						currency,
						onStepComplete,
						options,
						onStepCompleted);
        }

		// анимация экспы
		GetPositions (RewardType.Experience, getPositions, positions);
		// Experience and stamina only use a start position; an end position supplied by the
		// delegate is ignored for them.
		completedStepsCounter++;
        MenuManager.Instance.FlyingMoney.AnimateExperience(
                        positions.StartPosition,
                        reward.XP,
                        onStepComplete,
                        options
        );

		
		// анимация стамины
        GetPositions (RewardType.Stamina, getPositions, positions);
		completedStepsCounter++;
        MenuManager.Instance.FlyingMoney.AnimateStamina(
						positions.StartPosition,
						reward.Stamina,
						onStepComplete,
						options);
		
		
		// анимация коробочек
		for (Shop.Box box = Shop.Box.Shop_Box1; box < Shop.Box.COUNT; box++)
		{
			// A box with no entry in reward.Packs leaves count at 0 from TryGetValue and is
			// skipped without a counted step.
			RewardType rewardType = GetRewardTypeFromShopBox(box);

			int count;
			reward.Packs.TryGetValue (box, out count);
			if (count > 0)
			{
				GetPositions(rewardType, getPositions, positions);
				completedStepsCounter++;
				MenuManager.Instance.FlyingMoney.AnimateShopBoxes (box,
					positions.StartPosition, count,
					onStepComplete, options);
			}
		}

		// This shift applies only to the default bottom-panel destinations: (0, -70) when
		// shiftItemsDestPosDown is true, otherwise (0, 0). Positions supplied by the delegate are
		// used as given.
		Vector2 defaultDestPosShift = new Vector2 (0, (shiftItemsDestPosDown ? -70 : 0));

		// анимация раскраски
		GetPositions(RewardType.Paints, getPositions, positions);
		if (positions.EndPosition == null)
            positions.EndPosition = new FlyingMoney.AnimPosition(MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image, defaultDestPosShift);

		List<Sprite> paintSprites = reward.Paints
				.Select(p => spriteHolderPaints.GetSprite (PaintManager.SpriteName (p)))
				.ToList();
		completedStepsCounter++;
		// The paint step resumes PaintManager's paint-changed event before counting down, and the
		// car-part and item steps below do the same for their own managers.
		MenuManager.Instance.FlyingMoney.AnimateItems (positions.StartPosition, positions.EndPosition, paintSprites, () => {
			PaintManager.Instance.ResumeEventPaintsChanged();
			onStepComplete();
		}, options);

		// анимация запчастей
		GetPositions(RewardType.Items, getPositions, positions);
        if (positions.EndPosition == null)
			positions.EndPosition = new FlyingMoney.AnimPosition(MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image, defaultDestPosShift);

		List<Sprite> carPartSprites = reward.CarPartsList
				.Select(part => spriteHolderCarParts.GetSprite(part.ToString()))
				.ToList();
		completedStepsCounter++;
		MenuManager.Instance.FlyingMoney.AnimateItems (positions.StartPosition, positions.EndPosition, carPartSprites, () => {
			CarPartsManager.Instance.ResumeEventPartsChanged();
			onStepComplete();
		}, options);


		// анимация предметов
		GetPositions(RewardType.Items, getPositions, positions);
        if (positions.EndPosition == null)
			positions.EndPosition = new FlyingMoney.AnimPosition(MenuManager.Instance.BottomButtonsPanel.TeamButton.image, defaultDestPosShift);

		List<Sprite> itemSprites = reward.ItemsList
				.Select(item => spriteHolderItems.GetSprite(item.Id))
				.ToList();
		completedStepsCounter++;
		MenuManager.Instance.FlyingMoney.AnimateItems (positions.StartPosition, positions.EndPosition, itemSprites, () => {
			ItemStorage.Instance.ResumeEventItemAdded();
			onStepComplete();
		}, options);



        // анимация бафов
        bool buffsWillAnimate = false;
        for (BuffManager.Type buffType = BuffManager.Type.EnhancedTeam; buffType < BuffManager.Type.Count; buffType++)
        {
            // AnimateBuff runs before the OR, so short-circuiting never skips a buff type. Each
            // buff type present in the reward adds one counted step.
            buffsWillAnimate = AnimateBuff(RewardType.Buffs, buffType, getPositions, defaultDestPosShift, reward, ref completedStepsCounter, onStepComplete, options) || buffsWillAnimate;
        }
        // If no buff animation started, the buff event is resumed here directly; otherwise each
        // buff animation's completion resumes it.
        if (!buffsWillAnimate)
        {
			BuffManager.Instance.ResumeEventItemAdded();
        }

		// анимация юнитов
		GetPositions(RewardType.Units, getPositions, positions);
		if (positions.EndPosition == null)
			positions.EndPosition = new FlyingMoney.AnimPosition(MenuManager.Instance.BottomButtonsPanel.TeamButton.image, defaultDestPosShift);
		
		List<Sprite> unitSprites = reward.Units
			.Select(p => Game.Instance.RewardResources.GetUnitSprite(p))
			.ToList();
		// Units are not counted: their animation gets no completion callback, so completeCallback
		// does not wait for them.
		MenuManager.Instance.FlyingMoney.AnimateItems(positions.StartPosition, positions.EndPosition, unitSprites, null, options);
		// This removes the initial balance of one; if every counted animation has already
		// finished, this call is the one that fires completeCallback.
		onStepComplete();
    }

    /// <summary>
    /// Returns true only when reward.Buffs holds the given buff type; in that case it adds one
    /// counted step and resumes the buff event when the step completes.
    /// </summary>
    bool AnimateBuff(RewardType rewardType, BuffManager.Type buffType, GetPositionsDelegate getPositions, Vector2 localShift, QuestReward reward, ref int completedStepsCounter, System.Action onStepComplete, FlyingMoney.Options options)
    {
        GetPositions(rewardType, getPositions, positions);
        // A default destination is set even for buff types the reward lacks.
        if (positions.EndPosition == null)
			positions.EndPosition = new FlyingMoney.AnimPosition(MenuManager.Instance.BottomButtonsPanel.BuffsDestination.image, localShift);

	    int amount;
		if (reward.Buffs.TryGetValue(buffType, out amount))
		{
			// The same sprite is repeated amount times, so an amount of 3 flies three identical
			// icons.
			List<Sprite> buffSprites = Enumerable.Repeat(spriteHolderBuffs.GetSprite(buffType.ToString()), amount).ToList();
			completedStepsCounter++;
			MenuManager.Instance.FlyingMoney.AnimateItems (positions.StartPosition, positions.EndPosition, buffSprites, () => {
				BuffManager.Instance.ResumeEventItemAdded();
				onStepComplete();
			}, options);
			return true;
        }else
        {
            return false;
        }
    }

	/// <summary>
	/// Shares one Positions object across all steps, so each caller must read it before the next
	/// call overwrites it. Each step starts from reset positions, with or without a delegate.
	/// </summary>
	void GetPositions(RewardType rewardType, GetPositionsDelegate getPositions, Positions positions)
    {
        positions.Reset();
        if (getPositions != null)
        {
            getPositions(rewardType, positions);
        }
    }

	public class Positions
    {
        public FlyingMoney.AnimPosition StartPosition { get; set; }
        public FlyingMoney.AnimPosition EndPosition { get; set; }

        public void Reset()
        {
            StartPosition = null;
            EndPosition = null;
        }
    }
}
