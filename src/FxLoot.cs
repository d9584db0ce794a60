/*
 * A battle loot pickup that grants its resource once and then fades and destroys itself. Init
 * stores the type and amount, picks the light sprite and plays the start animation. Non-water loot
 * collects itself after 6 s or when the battle ends. Water instead fades out after
 * TimeToAutoHideWater, or when the left team wins. Collect grants the resource, spawns floating
 * reward text and starts the short fade.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxLoot : MonoBehaviour
{


	[SerializeField]
	private Button button;

	[SerializeField]
	private SpriteRenderer icon;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Sprite waterLightSprite;

	[SerializeField]
	private Sprite coinsLightSprite;

	[SerializeField]
	private Sprite defaultLightSprite;

	private float timeToAutoPick = 6f;

	[SerializeField]
	private SpriteRenderer lightRenderer;

	private float autoDestroyFadeDuration = 3f;

	private BattleLoot.InBattleItemType resType;

	private int resCount;

	private float started;

	private Sequence hideTween;

	/// <summary>
	/// Starts with an empty handler so it can be raised without a null check.
	/// </summary>
	public event Action Claimed = delegate()
	{
	};

	/// <summary>
	/// Stamps the fixed time at creation; both the water auto-hide wait and the 6 s auto-collect
	/// are measured from it.
	/// </summary>
	private void Awake()
	{
		this.started = Time.fixedTime;
	}

	private IEnumerator CoAutoDestroyWaiting()
	{
		while (Time.fixedTime - this.started < BattleParams.Instance.TimeToAutoHideWater)
		{
			yield return WaitFor.FixedUpdate;
		}
		this.HideItem(this.autoDestroyFadeDuration);
		yield break;
	}

	/// <summary>
	/// Subscribes to BattleEnded, which OnDestroy removes. The animation state is "start_" plus the
	/// lowercased type name, so Coins plays "start_coins". Only water starts the auto-hide timer.
	/// </summary>
	public void Init(BattleLoot.InBattleItemType resType, int resCount)
	{
		GameController.Instance.BattleEnded += this.OnBattleEnded;
		this.resType = resType;
		this.resCount = resCount;
		switch (resType)
		{
		case BattleLoot.InBattleItemType.Coins:
			this.lightRenderer.sprite = this.coinsLightSprite;
			break;
		case BattleLoot.InBattleItemType.Water:
			base.StartCoroutine(this.CoAutoDestroyWaiting());
			this.lightRenderer.sprite = this.waterLightSprite;
			break;
		default:
			this.lightRenderer.sprite = this.defaultLightSprite;
			break;
		}
		this.animator.Play("start_" + resType.ToString().ToLowerInvariant());
	}

	public void OnDestroy()
	{
		TweenUtils.KillAndNull<Sequence>(ref this.hideTween, false);
		if (GameController.Instance != null)
		{
			GameController.Instance.BattleEnded -= this.OnBattleEnded;
		}
	}

	/// <summary>
	/// Non-water loot is collected when the battle ends. Water fades over 0.5 s only if the left
	/// team won, and otherwise stays.
	/// </summary>
	private void OnBattleEnded()
	{
		if (this.resType != BattleLoot.InBattleItemType.Water)
		{
			this.Collect();
		}
		else if (GameController.Instance.BattleState == GameController.BattleStateEnum.LeftTeamWon)
		{
			this.HideItem(0.5f);
		}
	}

	protected virtual void FixedUpdate()
	{
		// This fires every fixed step after 6 s; Collect's button check turns the repeat calls
		// into no-ops.
		if (this.resType != BattleLoot.InBattleItemType.Water && Time.fixedTime - this.started > this.timeToAutoPick)
		{
			this.Collect();
		}
	}

	/// <summary>
	/// Fades icon and light together on the fixed-update clock and destroys the object when done. A
	/// new call replaces any fade already running.
	/// </summary>
	public void HideItem(float duration)
	{
		TweenUtils.KillAndNull<Sequence>(ref this.hideTween, false);
		this.hideTween = DOTween.Sequence();
		this.hideTween.SetUpdate(UpdateType.Fixed);
		this.hideTween.Append(DOTween.ToAlpha(() => this.icon.color, delegate(Color x)
		{
			this.icon.color = x;
		}, 0f, duration));
		this.hideTween.Insert(0f, DOTween.ToAlpha(() => this.lightRenderer.color, delegate(Color x)
		{
			this.lightRenderer.color = x;
		}, 0f, duration));
		this.hideTween.OnComplete(delegate
		{
			UnityEngine.Object.Destroy(base.gameObject);
		});
		this.hideTween.OnKill(delegate
		{
			this.hideTween = null;
		});
	}

	public void Collect()
	{
		// A disabled button marks the item as already collected, so the resource is granted at
		// most once.
		if (!this.button.enabled)
		{
			return;
		}
		this.button.enabled = false;
		BattleLoot.InBattleItemType inBattleItemType = this.resType;
		switch (inBattleItemType)
		{
		case BattleLoot.InBattleItemType.Coins:
			MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, this.resCount);
			break;
		case BattleLoot.InBattleItemType.Fuel:
			StaminaManager.Instance.Add(this.resCount);
			break;
		case BattleLoot.InBattleItemType.Water:
			GameController.Instance.LeftTeam.WaterManager.AddResources(new CreatureTemplate.CostInfo(this.resCount, 0));
			break;
		case BattleLoot.InBattleItemType.XmasBox:
			// XmasBox grants nothing here; the handlers of Claimed deal with it.
			this.Claimed();
			break;
		}
		SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
		{
			m.DoLoot();
		});
		FxEarnedResourceText fxEarnedResourceText = UnityEngine.Object.Instantiate<FxEarnedResourceText>(GameController.Instance.BattleEffects.FxEarnedResourceText);
		// The reward text spawns 30 units above the icon, at z 10.
		fxEarnedResourceText.transform.position = new Vector3(this.icon.transform.position.x, this.icon.transform.position.y + 30f, 10f);
		fxEarnedResourceText.ResourceCount = this.resCount;
		fxEarnedResourceText.ResourceType = this.resType;
		this.HideItem(0.1f);
	}
}
