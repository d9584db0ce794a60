/*
 * Defines three extension methods on QuestReward. Each passes a new private IQuestRewardHandler to
 * reward.Handle, then reads what the handler built from the callbacks it received. CalcPrice sums
 * a sell price, SaveToString writes a text form using the QuestRewardTokens separators and names,
 * and Split makes smaller rewards. Every call makes a new handler, so no state carries over
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


public static class QuestRewardCalcPrice
{
	/// <summary>
	/// Prices only Shop_Box1 packs, car parts, collectable items and stamina; every other callback
	/// throws, so CalcPrice fails on a reward holding anything else.
	/// </summary>
	private class QRPriceHandler : IQuestRewardHandler
	{
		public int Price { get; set; }

		public void HandleBuff(BuffManager.Type buff, int count)
		{
			throw new NotImplementedException();
		}

		public void HandlePacks(Shop.Box pack, int count)
		{
			switch (pack)
			{
				case Shop.Box.Shop_Box1:
					// Any other box type throws a plain Exception instead of adding a price.
					Price += SellerManager.Instance.PackCoinsCost * count;
					break;
				default:
					throw new Exception();
			}
		}

		public void HandlePaint(PaintManager.Paint paint)
		{
			throw new NotImplementedException();
		}

		public void HandleRandomBuffs(int count)
		{
			throw new NotImplementedException();
		}

		public void HandleRandomItem(QuestReward.RandomElement e)
		{
			throw new NotImplementedException();
		}

		public void HandleRandomPaints(int count)
		{
			throw new NotImplementedException();
		}

		public void HandleRewardCarPart(CarPartId part, int count)
		{
			// Example: 2 car parts with SellPrice 40 add 80.
			Price += CarPartsManager.Instance.GetCarPartInfo(part, true).SellPrice * count;
		}

		public void HandleRewardCurrency(InGameCurrencies currency, int count)
		{
			throw new NotImplementedException("QRPriceHandler invalid currency: " + currency);
		}

		public void HandleRewardItem(CollectableItem item, int count)
		{
			Price += item.SellPrice * count;
		}

		public void HandleRewardStamina(int stamina)
		{
			Price += WebConfigParams.Instance.StaminaSellerPricePerOne * stamina;
		}

		public void HandleRewardXP(int xp)
		{
			throw new NotImplementedException();
		}

		public void HandleUnits(CreatureTemplate.CreatureType unit)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Example: 3 items with SellPrice 50 plus 10 stamina at StaminaSellerPricePerOne 2 returns 150
	/// + 20 = 170.
	/// </summary>
	public static int CalcPrice(this QuestReward reward)
	{
		QRPriceHandler handler = new QRPriceHandler();
		reward.Handle(handler);
		return handler.Price;
	}
}

public static class QuestRewardSaveToString
{
	/// <summary>
	/// Appends one entry per callback, with its fields joined by SplitTokens (a space) and each
	/// entry ended by SplitRewards (a semicolon). The text follows the order in which Handle makes
	/// the callbacks.
	/// </summary>
	private class QRStringHandler : IQuestRewardHandler
	{
		private StringBuilder b = new StringBuilder();
		private string tokenEnd = QuestRewardTokens.SplitTokens;
		private string rewardEnd = QuestRewardTokens.SplitRewards;

		public void HandleBuff(BuffManager.Type buff, int count)
		{
			// Example: a buff whose enum name is X with count 2 writes "buff X 2;".
			b.Append(QuestRewardTokens.Buff);
			b.Append(tokenEnd);
			b.Append(buff.ToString());
			b.Append(tokenEnd);
			b.Append(count);
			b.Append(rewardEnd);
		}

		public void HandlePacks(Shop.Box pack, int count)
		{
			// Only the box name is lowercased, so Shop_Box1 with count 3 writes "shop_box1 3;".
			// Other entries keep enum case.
			b.Append(pack.ToString().ToLowerInvariant());
			b.Append(tokenEnd);
			b.Append(count);
			b.Append(rewardEnd);
		}

		public void HandleRandomBuffs(int count)
		{
			b.Append(QuestRewardTokens.RandomBuffs);
			b.Append(tokenEnd);
			b.Append(count);
			b.Append(rewardEnd);
		}

		public void HandleRewardCarPart(CarPartId part, int count)
		{
			// The carpart_ prefix is joined to the part name with no separator, so the name and
			// count form two tokens.
			b.Append("carpart_");
			b.Append(part.ToString());
			b.Append(tokenEnd);
			b.Append(count);
			b.Append(rewardEnd);
		}

		public void HandleRewardCurrency(InGameCurrencies currency, int count)
		{
			// There is no leading token, so a currency entry is just the enum name and the count.
			b.Append(currency.ToString());
			b.Append(tokenEnd);
			b.Append(count);
			b.Append(rewardEnd);
		}

		public void HandleRewardItem(CollectableItem item, int count)
		{
			// Items are written by Id, with no token before them.
			b.Append(item.Id);
			b.Append(tokenEnd);
			b.Append(count);
			b.Append(rewardEnd);
		}

		public void HandleRewardStamina(int stamina)
		{
			b.Append(QuestRewardTokens.Stamina);
			b.Append(tokenEnd);
			b.Append(stamina);
			b.Append(rewardEnd);
		}

		public void HandleRewardXP(int xp)
		{
			b.Append(QuestRewardTokens.Xp);
			b.Append(tokenEnd);
			b.Append(xp);
			b.Append(rewardEnd);
		}

		public void HandlePaint(PaintManager.Paint paint)
		{
			// Paint and unit entries carry no count, so each callback writes one paint or one
			// unit.
			b.Append(QuestRewardTokens.Paint);
			b.Append(tokenEnd);
			b.Append(paint.ToString());
			b.Append(rewardEnd);
		}

		public void HandleRandomPaints(int count)
		{
			b.Append(QuestRewardTokens.RandomPaints);
			b.Append(tokenEnd);
			b.Append(count);
			b.Append(rewardEnd);
		}

		/// <summary>
		/// Writes the category token, the count, then every available type. Example: two random
		/// items from types A and B give "RandomItems 2 A B;". A category other than CarPart or
		/// Item throws.
		/// </summary>
		public void HandleRandomItem(QuestReward.RandomElement e)
		{
			switch (e.ItemCategory)
			{
				case QuestReward.RandomElement.Category.CarPart:
					b.Append(QuestRewardTokens.RandomCarParts);
					break;
				case QuestReward.RandomElement.Category.Item:
					b.Append(QuestRewardTokens.RandomItems);
					break;
				default:
					throw new Exception("QuestRewardSaveToString invalid RandomItem category: " + e.ItemCategory);
			}

			b.Append(tokenEnd);
			b.Append(e.Count);
			b.Append(tokenEnd);
			var strs = e.AvailableTypes.Select(t => t.ToString()).ToArray();
			b.Append(string.Join(tokenEnd, strs));
			b.Append(rewardEnd);
		}

		public void HandleUnits(CreatureTemplate.CreatureType unit)
		{
			b.Append(QuestRewardTokens.Unit);
			b.Append(tokenEnd);
			b.Append(unit.ToString());
			b.Append(rewardEnd);
		}

		/// <summary>
		/// Returns an empty string when Handle made no callbacks.
		/// </summary>
		public override string ToString()
		{
			return b.ToString();
		}
	}

	public static string SaveToString(this QuestReward reward)
	{
		QRStringHandler handler = new QRStringHandler();
		reward.Handle(handler);
		return handler.ToString();
	}
}

public static class QuestRewardSplit
{
	/// <summary>
	/// Items, car parts, buffs, random buffs, random paints and random items become one reward per
	/// unit. XP, stamina, a currency and packs stay whole in one reward each. A paint or unit gives
	/// one reward per callback.
	/// </summary>
	private class QRSplitHandler : IQuestRewardHandler
	{
		public List<QuestReward> HandleResult { get; set; }

		/// <summary>
		/// Must run before the handler is passed to Handle; until then HandleResult is null and the
		/// first callback throws.
		/// </summary>
		public void Init()
		{
			HandleResult = new List<QuestReward>();
		}

		public void HandleRewardXP(int xp)
		{
			QuestReward r = new QuestReward();
			r.XP = xp;
			HandleResult.Add(r);
		}

		public void HandleRewardStamina(int stamina)
		{
			QuestReward r = new QuestReward();
			r.Stamina = stamina;
			HandleResult.Add(r);
		}

		public void HandleRewardCurrency(InGameCurrencies currency, int count)
		{
			QuestReward r = new QuestReward();
			r.Currencies[currency] = count;
			HandleResult.Add(r);
		}

		public void HandleRewardItem(CollectableItem item, int count)
		{
			// Example: count 3 gives three rewards holding the item once each; a count of zero or
			// less gives none.
			for(int i = 0; i < count; i++)
			{
				QuestReward r = new QuestReward();
				r.Items.Add(item, 1);
				HandleResult.Add(r);
			}
		}

		public void HandleRewardCarPart(CarPartId part, int count)
		{
			for(int i = 0; i < count; i++)
			{
				QuestReward r = new QuestReward();
				r.CarParts.Add(part, 1);
				HandleResult.Add(r);
			}
		}

		public void HandlePacks(Shop.Box pack, int count)
		{
			QuestReward r = new QuestReward();
			r.Packs.Add(pack, count);
			HandleResult.Add(r);
		}

		public void HandleBuff(BuffManager.Type buff, int count)
		{
			for(int i = 0; i < count; i++)
			{
				QuestReward r = new QuestReward();
				r.Buffs.Add(buff, 1);
				HandleResult.Add(r);
			}
		}

		public void HandleRandomBuffs(int count)
		{
			for(int i = 0; i < count; i++)
			{
				QuestReward r = new QuestReward();
				r.RandomBuffs = 1;
				HandleResult.Add(r);
			}
		}

		public void HandlePaint(PaintManager.Paint paint)
		{
			QuestReward r = new QuestReward();
			r.Paints.Add(paint);
			HandleResult.Add(r);
		}

		public void HandleRandomPaints(int count)
		{
			for(int i = 0; i < count; i++)
			{
				QuestReward r = new QuestReward();
				r.RandomPaints = 1;
				HandleResult.Add(r);
			}
		}

		public void HandleRandomItem(QuestReward.RandomElement e)
		{
			for(int i = 0; i < e.Count; i++)
			{
				// Clones the element so the caller's element keeps its own Count.
				var tmp = e.Clone();
				tmp.Count = 1;
				QuestReward r = new QuestReward();
				r.RandomItems.Add(tmp);
				HandleResult.Add(r);
			}
		}

		public void HandleUnits(CreatureTemplate.CreatureType unit)
		{
			QuestReward r = new QuestReward();
			r.Units.Add(unit);
			HandleResult.Add(r);
		}
	}

	/// <summary>
	/// Example: a reward of 2 buffs and 5 stamina splits into three rewards: one buff, one buff and
	/// 5 stamina.
	/// </summary>
	public static List<QuestReward> Split(this QuestReward reward)
	{
		QRSplitHandler handler = new QRSplitHandler();
		handler.Init();
		reward.Handle(handler);
		return handler.HandleResult;
	}
}

/// <summary>
/// Separators and names used in the SaveToString text; changing any value here changes the text
/// written for every reward.
/// </summary>
public class QuestRewardTokens
{
	public const string SplitRewards = ";";
	public const string SplitTokens = " ";

	public const string Buff = "buff";
	public const string Xp = "xp";
	public const string Stamina = "stamina";
	public const string Paint = "paint";
	public const string Unit = "unit";

	public const string RandomItems = "RandomItems";
	public const string RandomBuffs = "RandomBuffs";
	public const string RandomCarParts = "RandomCarParts";
	public const string RandomPaints = "RandomPaints";
}
