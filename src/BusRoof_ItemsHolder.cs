/*
 * Holds the roof items of a bus skin and re-evaluates all of them whenever coins, stamina or
 * inventory change, or uses fixed counts once SetupForceItems is called. Subscriptions made in
 * Awake are removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BusRoof_ItemsHolder : MonoBehaviour
{
	public BusRoof_Item[] Items
	{
		get
		{
			return this.items;
		}
	}

	/// <summary>
	/// Once forced, live changes still trigger a check, but the fixed values are used; nothing
	/// switches force mode back off.
	/// </summary>
	public void SetupForceItems(int money, int stamina, int items)
	{
		this.isForce = true;
		this.forceMoney = money;
		this.forceStamina = stamina;
		this.forceItems = items;
		this.CheckShowing();
	}

	private void Awake()
	{
		this.items = base.GetComponentsInChildren<BusRoof_Item>();
		var c = MoneyManager.Instance.CurrencyChanged;
        // Only the Coins entry of the currency table is hooked; OnDestroy builds an equal
        // delegate, which Delegate.Remove matches by target and method.
        c[InGameCurrencies.Coins] = (MoneyManager.ChangedDelegate)Delegate.Combine(c[InGameCurrencies.Coins], new MoneyManager.ChangedDelegate(this.OnCoinsChanged));
        StaminaManager.Instance.StaminaChanged += this.OnStaminaChanged;
		ItemStorage.Instance.ItemChanged += this.OnItemChanged;
		this.CheckShowing();
	}

	private void OnDestroy()
	{
        var c = MoneyManager.Instance.CurrencyChanged;
        c[InGameCurrencies.Coins] = (MoneyManager.ChangedDelegate)Delegate.Remove(c[InGameCurrencies.Coins], new MoneyManager.ChangedDelegate(this.OnCoinsChanged));
        StaminaManager.Instance.StaminaChanged -= this.OnStaminaChanged;
		ItemStorage.Instance.ItemChanged -= this.OnItemChanged;
	}

	private void OnItemChanged()
	{
		this.CheckShowing();
	}

	private void OnStaminaChanged(int oldValue, int stamina)
	{
		this.CheckShowing();
	}

	private void OnCoinsChanged(int current, int delta)
	{
		this.CheckShowing();
	}

	private void CheckShowing()
	{
		// Guards calls made before Awake has collected the items.
		if (this.items == null)
		{
			Debug.LogWarning("BusRoof: items not ready yet");
			return;
		}
		foreach (BusRoof_Item busRoof_Item in this.items)
		{
			if (this.isForce)
			{
				busRoof_Item.CheckShowing(new int?(this.forceMoney), new int?(this.forceStamina), new int?(this.forceItems));
			}
			else
			{
				busRoof_Item.CheckShowing(default(int?), default(int?), default(int?));
			}
		}
	}

	private BusRoof_Item[] items;

	private bool isForce;

	private int forceMoney;

	private int forceStamina;

	private int forceItems;

	public enum ItemType
	{
		coins,
		items,
		fuel
	}
}
