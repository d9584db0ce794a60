using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// What a <see cref="PutItemMenu"/> lists and how it is placed: the entries (items, car parts,
/// paints or a mission's possible rewards, each with the sprite holder that draws it), optional
/// drop chances, where the arrow points, and what the "no items" panel may offer.
/// </summary>
public class PutItemMenuOptions
{
    public PutItemMenuOptions()
    {
        Items = new List<PutItemPanel.CollectableItemsWrapper>();
        Corner = Corners.CornerType.Bottom;
    }

    /// <summary>
    /// Caption above the list; no caption when null.
    /// </summary>
    public string HeaderText { get; set; }

    /// <summary>
    /// Side of the list the arrow is on: Top lists grow downwards from the arrow, Bottom lists
    /// upwards.
    /// </summary>
    public Corners.CornerType Corner { get; set; }

    /// <summary>
    /// Arrow position in the menu's local space.
    /// </summary>
    public Vector3 ArrowPosition { get; set; }

    public IEnumerable<PutItemPanel.CollectableItemsWrapper> Items { get; private set; }

    /// <summary>
    /// Drop chance of each entry of Items, in the same order; null when there are none.
    /// </summary>
    public IEnumerable<int> Chances { get; private set; }

    /// <summary>
    /// Which entries are shown as selected.
    /// </summary>
    public Func<PutItemPanel.CollectableItemsWrapper, bool> IsSelected { get; set; }

    /// <summary>
    /// With no items: the item the player looks for, to offer a battle or the seller that has it.
    /// </summary>
    public Predicate<CollectableItem> IsItemFromBattleNeeded { get; set; }

    /// <summary>
    /// With no items: a seller's reward that would do, to offer the seller.
    /// </summary>
    public Predicate<QuestReward> IsRewardSuitable { get; set; }

    public bool DenySellerButton { get; set; }

    public bool DenyTimeBoxButton { get; set; }

    public void SetItems(IEnumerable<InventoryItem> items, SpriteHolder holder)
    {
        SetEntries(items.Where(i => i.Count > 0)
            .Select(i => new PutItemPanel.CollectableItemsWrapper(i.Item, i.Count, holder)), null);
    }

    public void SetItems(IEnumerable<KeyValuePair<CollectableItem, int>> items, SpriteHolder holder)
    {
        SetEntries(items.Where(p => p.Value > 0)
            .Select(p => new PutItemPanel.CollectableItemsWrapper(p.Key, p.Value, holder)), null);
    }

    /// <summary>
    /// One entry per part id, counting repeated ids.
    /// </summary>
    public void SetParts(IEnumerable<CarPartId> parts, SpriteHolder holder)
    {
        SetEntries(parts.GroupBy(p => p)
            .Select(g => new PutItemPanel.CollectableItemsWrapper(g.Key, g.Count(), holder)), null);
    }

    /// <summary>
    /// The paints the player has unlocked.
    /// </summary>
    public void SetPaints(SpriteHolder holder)
    {
        SetEntries(PaintManager.Instance.UnlockedPaints
            .Select(p => new PutItemPanel.CollectableItemsWrapper(p, 1, holder)), null);
    }

    /// <summary>
    /// What a mission may give, each with its chance: the items still to be won (drawn from
    /// itemsHolder), then the currencies (drawn as bars from barsHolder).
    /// </summary>
    public void SetPossibleMissionRewards(MissionsStorage.PossibleMissionReward reward, SpriteHolder itemsHolder, SpriteHolder barsHolder)
    {
        var entries = new List<PutItemPanel.CollectableItemsWrapper>();
        var chances = new List<int>();
        foreach (var item in reward.Items.Where(i => i != null))
        {
            entries.Add(new PutItemPanel.CollectableItemsWrapper(item.Item, 1, itemsHolder));
            chances.Add(item.RealChance);
        }
        foreach (var currency in reward.Currencies)
        {
            entries.Add(new PutItemPanel.CollectableItemsWrapper(currency.Currency, currency.Amount, barsHolder));
            chances.Add(currency.Chance);
        }
        SetEntries(entries, chances);
    }

    private void SetEntries(IEnumerable<PutItemPanel.CollectableItemsWrapper> entries, List<int> chances)
    {
        // Built once, so the menu counts and lists the same entries.
        Items = entries.ToList();
        Chances = chances;
    }
}
