/*
 * A Unity UI row that shows one parameter with a caption, an icon, a current value and a signed
 * change ("next value") coloured by whether the change helps. Overloads of Init fill it for unit
 * upgrades, battle item upgrades, fixed item parameters and bus features; InitZombiepedia shows a
 * bare value with a repainted icon cached in a static dictionary. Each fill records its panel type
 * and upgrade kind, then goes through SetTextColor, SetCurrentValueText and SetNextValueText.
 * AnimateUpgrade later slides the change onto the current value and flashes the icon using the
 * material made in Awake and destroyed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnitParamPanel : MonoBehaviour
{
	/// <summary>
	/// GetTextColor compares text colours against these values, so text tinted by SetTextColor can
	/// be read back as White, Green or Red.
	/// </summary>
	private static readonly Color ColorWhite = new Color32(204, 207, 206, 255);

	private static readonly Color ColorGreen = new Color32(121, 207, 0, 255);

	private static readonly Color ColorRed = new Color(1f, 0.08f, 0.25f, 1f);

	private static readonly Color ColorOutlineBright = new Color32(73, 82, 79, 128);

	public static readonly Color ColorDarkGray = new Color32(76, 83, 76, 255);

	public static readonly Color ColorOutlineYellow = new Color32(215, 197, 120, 255);

	public static readonly Color ColorOutlineYellowLight = new Color32(183, 176, 148, 255);

	/// <summary>
	/// Repainted icons keyed by sprite name and shared by every panel; SetZombiepediaIcon creates
	/// it on first use and DisposeRepaintedSprites drops it.
	/// </summary>
	private static Dictionary<string, Sprite> zombiepediaRepaintedSprites;

	[SerializeField]
	private TextV2 caption;

	[SerializeField]
	private TextV2 currentValue;

	[SerializeField]
	private TextV2 nextValue;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private SpriteHolder charIconsHolder;

	[SerializeField]
	private Shader shaderLerpColor;

	private int finalValue;

	/// <summary>
	/// Made per instance from shaderLerpColor; the icon uses it only during the flash in
	/// AnimateUpgrade.
	/// </summary>
	private Material materialWhite;

	/// <summary>
	/// Cached id of the "_LerpColor" shader property, set in Awake and animated by AnimateUpgrade.
	/// </summary>
	private int idLerpColor;

	/// <summary>
	/// Set by every fill except the bus one; SetNewValue uses it to find the unit's upgrade record.
	/// </summary>
	private CreatureTemplate.CreatureType creatureType;

	public UnitParamPanel.PanelType CurrentPanelType { get; private set; }

	public UnitParamPanel.ParamType UnitOrBattleItemParamType { get; private set; }

	public UnitUpgradeManager.UpgradeType UnitUpgradeType { get; private set; }

	public BattleItemUpgradeManager.UpgradeType BattleItemUpgradeType { get; private set; }

	/// <summary>
	/// True only when the last SetNextValueText call got a non-zero change.
	/// </summary>
	public bool HaveNextLevelText { get; private set; }

	public UnitParamPanel.TextColor NextValueColor
	{
		get
		{
			return GetTextColor(nextValue.color);
		}
	}

	public UnitParamPanel.TextColor CurrentValueColor
	{
		get
		{
			return GetTextColor(currentValue.color);
		}
		set
		{
			SetTextColor(currentValue, value);
		}
	}

	public Vector2 CurrentValueOffset
	{
		get
		{
			return currentValue.rectTransform.anchoredPosition;
		}
		set
		{
			currentValue.rectTransform.anchoredPosition = value;
		}
	}

	/// <summary>
	/// Any colour other than the green or red, including the dark gray ones, reads back as White.
	/// </summary>
	private static UnitParamPanel.TextColor GetTextColor(Color color)
	{
		if (color == ColorGreen)
		{
			return UnitParamPanel.TextColor.Green;
		}
		if (color == ColorRed)
		{
			return UnitParamPanel.TextColor.Red;
		}
		return UnitParamPanel.TextColor.White;
	}

	/// <summary>
	/// The next zombiepedia fill rebuilds the dictionary and repaints its icons again.
	/// </summary>
	public static void DisposeRepaintedSprites()
	{
		UnitParamPanel.zombiepediaRepaintedSprites = null;
	}

	/// <summary>
	/// shaderLerpColor must be assigned before Awake runs, since the material is built from it
	/// here.
	/// </summary>
	private void Awake()
	{
		materialWhite = new Material(shaderLerpColor);
		idLerpColor = Shader.PropertyToID("_LerpColor");
	}

	/// <summary>
	/// The material was created by this component in Awake, so it is destroyed with it.
	/// </summary>
	private void OnDestroy()
	{
		UnityEngine.Object.Destroy(materialWhite);
	}

	/// <summary>
	/// The current value is the unit's rank value and the change is the value with reserved items
	/// minus that rank. Example: rank 3, rank plus items 5, gives "3" and a green "+2" when bigger
	/// is better. A rank of 0 shows "-". Non-human units throw, but only after the caption and icon
	/// have been set.
	/// </summary>
	public void Init(CreatureTemplate creature, UnitUpgradeManager.UpgradeType upgradeType, UnitReservedItems reservedItems = null)
	{
		CurrentPanelType = UnitParamPanel.PanelType.UnitUpgradableParam;
		UnitUpgradeType = upgradeType;
		creatureType = creature.UnitId;
		caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + upgradeType.ToString());
		SetIconSprite(upgradeType);
		int rankValue = UnitUpgradeManager.Instance.GetRankValue(creature, upgradeType);
		if (!UnitsManager.IsHumanPerson(creature.UnitId))
		{
			throw new InvalidOperationException("must be human: " + creature.UnitId);
		}
		// Without reserved items the change is 0, so the next-value text stays blank.
		int num = (reservedItems != null) ? reservedItems.GetRankAndItemsValue(creature, upgradeType) : rankValue;
		int num2 = num - rankValue;
		SetTextColor(currentValue, UnitParamPanel.TextColor.White);
		SetCurrentValueText((rankValue != 0) ? rankValue.ToString() : "-", TextAnchor.MiddleCenter);
		SetNextValueText((float)num2, UnitUpgradeManager.UpgradeTypeBiggerIsBetter(upgradeType));
	}

	/// <summary>
	/// Shows no caption and no change, and uses the caller's colour. When ignoreBaseValue is set
	/// the shown value is always 12 instead of the rank. A null creature is allowed while editing
	/// outside play mode and sets the type to None; otherwise it only logs an error and continues.
	/// </summary>
	public void InitZombiepedia(CreatureTemplate creature, UnitParamPanel.TextColor color, UnitUpgradeManager.UpgradeType upgradeType, bool ignoreBaseValue)
	{
		CurrentPanelType = UnitParamPanel.PanelType.UnitUpgradableParam;
		UnitUpgradeType = upgradeType;
		if (creature == null)
		{
			if (Application.isEditor && !Application.isPlaying)
			{
				creatureType = CreatureTemplate.CreatureType.None;
			}
			else
			{
				Debug.LogError("Creature is null");
			}
		}
		else
		{
			creatureType = creature.UnitId;
		}
		caption.text = string.Empty;
		nextValue.text = string.Empty;
		SetZombiepediaIcon(upgradeType);
		int num = 12;
		if (!ignoreBaseValue)
		{
			num = UnitUpgradeManager.Instance.GetRankValue(creature, upgradeType);
		}
		SetTextColor(currentValue, color);
		SetCurrentValueText(num.ToString(), TextAnchor.MiddleCenter);
		// Overrides the centred alignment that SetCurrentValueText has just applied.
		currentValue.alignment = TextAnchor.LowerLeft;
	}

	/// <summary>
	/// When showNextValue is false the next value equals the current one, so the change is 0 and
	/// its text is blank.
	/// </summary>
	public void Init(CreatureTemplate creature, BattleItemUpgradeManager.UpgradeType upgradeType, bool showNextValue)
	{
		CurrentPanelType = UnitParamPanel.PanelType.BattleItemUpgradableParam;
		BattleItemUpgradeType = upgradeType;
		creatureType = creature.UnitId;
		caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + upgradeType.ToString());
		SetIconSprite(creature.UnitId, upgradeType);
		float num = BattleItemUpgradeManager.Instance.GetParameterValue(creature.UnitId, upgradeType);
		float num2 = (!showNextValue) ? num : BattleItemUpgradeManager.Instance.GetNextParameterValue(creature.UnitId, upgradeType);
		float num3 = num2 - num;
		// FireDuration is divided by 10 and rounded to one decimal, for example 35 becomes 3.5 and
		// a change of 5 becomes 0.5.
		if (upgradeType == BattleItemUpgradeManager.UpgradeType.FireDuration)
		{
			num = (float)Math.Round((double)(num / 10f), 1);
			num3 = (float)Math.Round((double)(num3 / 10f), 1);
		}
		SetTextColor(currentValue, UnitParamPanel.TextColor.White);
		// A value that is 0 after scaling shows "-"; with FireDuration that includes raw values
		// under 0.5.
		SetCurrentValueText((num != 0f) ? num.ToString() : "-", TextAnchor.MiddleCenter);
		SetNextValueText(num3, BattleItemUpgradeManager.UpgradeTypeBiggerIsBetter(upgradeType));
	}

	private void SetCurrentValueText(string text, TextAnchor alignment = TextAnchor.MiddleCenter)
	{
		currentValue.text = text;
		currentValue.alignment = alignment;
	}

	/// <summary>
	/// Fixed item parameters have no upgrade, so the change passed on is always 0 and the
	/// next-value text is blank.
	/// </summary>
	public void Init(CreatureTemplate creature, UnitParamPanel.ParamType paramType)
	{
		creatureType = creature.UnitId;
		CurrentPanelType = UnitParamPanel.PanelType.UnitOrBattleItemParam;
		UnitOrBattleItemParamType = paramType;
		caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade." + paramType.ToString());
		SetIconSprite(paramType);
		SetTextColor(currentValue, UnitParamPanel.TextColor.White);
		SetCurrentValueText(this.GetParamValue(creature, paramType), TextAnchor.MiddleCenter);
		SetNextValueText(0f, true);
	}

	/// <summary>
	/// The current value comes from the current level and the next value from the next level; the
	/// row shows the current value and their difference. Any other feature throws after the caption
	/// has been set.
	/// </summary>
	public void Init(BusManager.Feature busUpgrade)
	{
		CurrentPanelType = UnitParamPanel.PanelType.BusParam;
		caption.text = LocalizationManager.Instance.Get("gui.menu.upgrade.bus." + busUpgrade);
		BusManager.FeatureLevel current = BusManager.FeatureLevel.Current;
		BusManager.FeatureLevel featureLevel = BusManager.FeatureLevel.Next;
		int num = 0;
		int num2 = 0;
		string spriteName;
		BusManager.FeatureSource source;
		switch (busUpgrade)
		{
		case BusManager.Feature.Damage:
			spriteName = "icon_ranged";
			source = BusManager.FeatureSource.BusLevel;
			break;
		case BusManager.Feature.Durability:
		{
			spriteName = "icon_health";
			source = BusManager.FeatureSource.BusLevel;
			// Placed-parts durability is added to both totals, so the change reflects only the bus
			// level.
			int featureValue = BusManager.Instance.GetFeatureValue(BusManager.Feature.Durability, BusManager.FeatureSource.PlacedParts, BusManager.FeatureLevel.Current);
			num += featureValue;
			num2 += featureValue;
			break;
		}
		case BusManager.Feature.Slots:
			spriteName = "icon_slots";
			source = BusManager.FeatureSource.BusLevel;
			break;
		case BusManager.Feature.Shield:
			spriteName = "icon_shield";
			source = BusManager.FeatureSource.PlacedParts;
			// Shield compares the current level with itself, so its change is always 0.
			featureLevel = BusManager.FeatureLevel.Current;
			break;
		default:
			throw new Exception("Unexpected bus upgrade: " + busUpgrade);
		}
		// At max bus level the next level is replaced by the current one, giving a change of 0 and
		// blank text.
		if (BusManager.Instance.MaxLevelReached && featureLevel == BusManager.FeatureLevel.Next)
		{
			featureLevel = BusManager.FeatureLevel.Current;
		}
		this.icon.sprite = this.charIconsHolder.GetSprite(spriteName);
		num += BusManager.Instance.GetFeatureValue(busUpgrade, source, current);
		num2 += BusManager.Instance.GetFeatureValue(busUpgrade, source, featureLevel);
		int num3 = num2 - num;
		SetTextColor(currentValue, UnitParamPanel.TextColor.White);
		SetCurrentValueText((num != 0) ? num.ToString() : "-", TextAnchor.MiddleCenter);
		SetNextValueText((float)num3, true);
	}

	/// <summary>
	/// Needs a prior unit-upgrade Init, since it uses creatureType and UnitUpgradeType. The shown
	/// change is addedValue minus the recorded upgrade at the given level, with bigger always
	/// better. Example: addedValue 7 and recorded upgrade 5 show a green "+2".
	/// </summary>
	public void SetNewValue(float addedValue, int level)
	{
		UnitUpgradeManager.UnitUpgradeRecord record = UnitUpgradeManager.Instance.GetRecord(this.creatureType);
		int upgrade = record.GetUpgrade(this.UnitUpgradeType, level);
		float num = addedValue - (float)upgrade;
		this.SetNextValueText(num, true);
	}

	public void SetEmptyValue()
	{
		SetNextValueText(0f, true);
	}

	/// <summary>
	/// The format always shows a sign and at most one decimal: 2.5 gives "+2.5", -3 gives "-3" and
	/// 0.04 gives "+0". A change is green when it moves the desired way, so with biggerIsBetter
	/// false a change of -2 is green and +2 is red. A zero change clears the text and resets it to
	/// white.
	/// </summary>
	private void SetNextValueText(float addedValue, bool biggerIsBetter)
	{
		string empty;
		if (addedValue != 0f)
		{
			HaveNextLevelText = true;
			empty = string.Format("{0:+0.#;-0.#}", addedValue);
			bool flag = (!biggerIsBetter) ? (addedValue < 0f) : (addedValue > 0f);
			SetTextColor(this.nextValue, (!flag) ? UnitParamPanel.TextColor.Red : UnitParamPanel.TextColor.Green);
		}
		else
		{
			HaveNextLevelText = false;
			empty = string.Empty;
			SetTextColor(nextValue, UnitParamPanel.TextColor.White);
		}
		this.nextValue.text = empty;
	}

	/// <summary>
	/// PrepareTime works for any creature, using its cooldown in seconds. Radius is only defined
	/// for the medkit (a fixed 65) and the molotov (its AoE radius), and Duration only for the
	/// molotov (3). Every other pair, including any Damage request, throws with the id and type.
	/// </summary>
	private string GetParamValue(CreatureTemplate creature, UnitParamPanel.ParamType paramType)
	{
		switch (paramType)
		{
		case UnitParamPanel.ParamType.PrepareTime:
			return creature.Cooldown.TotalSeconds.ToString();
		case UnitParamPanel.ParamType.Radius:
			switch (creature.UnitId)
			{
			case CreatureTemplate.CreatureType.item_medkit:
			{
				float num = 65f;
				return num.ToString();
			}
			case CreatureTemplate.CreatureType.item_molotov:
				return creature.AoeRadius.ToString();
			}
			break;
		case UnitParamPanel.ParamType.Duration:
			if (creature.UnitId == CreatureTemplate.CreatureType.item_molotov)
			{
				return 3f.ToString();
			}
			break;
		}
		throw new InvalidOperationException(creature.UnitId.ToString() + " " + paramType);
	}

	/// <summary>
	/// Each icon is repainted once and reused across panels until DisposeRepaintedSprites clears
	/// the cache.
	/// </summary>
	private void SetZombiepediaIcon(UnitUpgradeManager.UpgradeType upgradeType)
	{
		string upgradeIconSpriteName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
		if (UnitParamPanel.zombiepediaRepaintedSprites == null)
		{
			UnitParamPanel.zombiepediaRepaintedSprites = new Dictionary<string, Sprite>();
		}
		if (!UnitParamPanel.zombiepediaRepaintedSprites.ContainsKey(upgradeIconSpriteName))
		{
			Sprite sprite = this.charIconsHolder.GetSprite(upgradeIconSpriteName);
			UnitParamPanel.zombiepediaRepaintedSprites[upgradeIconSpriteName] = RepaintableAnimation.Repaint(Colors.ZombiepediaUnitParamsRepaint, sprite, new Vector2(0f, 1f));
		}
		this.icon.sprite = UnitParamPanel.zombiepediaRepaintedSprites[upgradeIconSpriteName];
	}

	private void SetIconSprite(UnitUpgradeManager.UpgradeType upgradeType)
	{
		string upgradeIconSpriteName = UnitUpgradeManager.GetUpgradeIconSpriteName(upgradeType);
		this.icon.sprite = this.charIconsHolder.GetSprite(upgradeIconSpriteName);
	}

	/// <summary>
	/// Several upgrade types share one icon; any type not listed throws.
	/// </summary>
	private void SetIconSprite(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType upgradeType)
	{
		string spriteName;
		switch (upgradeType)
		{
		case BattleItemUpgradeManager.UpgradeType.HitPoints:
			spriteName = "icon_health";
			break;
		case BattleItemUpgradeManager.UpgradeType.Healing:
			spriteName = "icon_health";
			break;
		case BattleItemUpgradeManager.UpgradeType.SpawnSpeed:
			spriteName = "icon_preparetime";
			break;
		case BattleItemUpgradeManager.UpgradeType.Damage:
			spriteName = "icon_damage";
			break;
		case BattleItemUpgradeManager.UpgradeType.FireDamage:
			spriteName = "icon_firedamage";
			break;
		case BattleItemUpgradeManager.UpgradeType.Explosive:
		case BattleItemUpgradeManager.UpgradeType.ExplosionDamageIn:
			spriteName = "icon_explosive";
			break;
		case BattleItemUpgradeManager.UpgradeType.Duration:
		case BattleItemUpgradeManager.UpgradeType.LifeTime:
		case BattleItemUpgradeManager.UpgradeType.FireDuration:
			spriteName = "icon_preparetime";
			break;
		default:
			throw new UnityException(upgradeType.ToString());
		}
		this.icon.sprite = this.charIconsHolder.GetSprite(spriteName);
	}

	/// <summary>
	/// Only PrepareTime, Radius and Duration have icons; Damage and anything else throw.
	/// </summary>
	private void SetIconSprite(UnitParamPanel.ParamType paramType)
	{
		string spriteName;
		if (paramType != UnitParamPanel.ParamType.PrepareTime)
		{
			if (paramType != UnitParamPanel.ParamType.Radius)
			{
				if (paramType != UnitParamPanel.ParamType.Duration)
				{
					throw new UnityException(paramType.ToString());
				}
				spriteName = "icon_preparetime";
			}
			else
			{
				spriteName = "icon_radius";
			}
		}
		else
		{
			spriteName = "icon_preparetime";
		}
		this.icon.sprite = this.charIconsHolder.GetSprite(spriteName);
	}

	/// <summary>
	/// The text must carry an OutlineV2 component, since every branch sets its outline colour. The
	/// default branch is only reached by values outside the enum.
	/// </summary>
	private void SetTextColor(TextV2 text, UnitParamPanel.TextColor color)
	{
		switch (color)
		{
		case UnitParamPanel.TextColor.White:
			text.color = UnitParamPanel.ColorWhite;
			text.GetComponent<OutlineV2>().EffectColor = UnitParamPanel.ColorOutlineBright;
			break;
		case UnitParamPanel.TextColor.Green:
			text.color = UnitParamPanel.ColorGreen;
			text.GetComponent<OutlineV2>().EffectColor = UnitParamPanel.ColorOutlineBright;
			break;
		case UnitParamPanel.TextColor.Red:
			text.color = UnitParamPanel.ColorRed;
			text.GetComponent<OutlineV2>().EffectColor = UnitParamPanel.ColorOutlineBright;
			break;
		case UnitParamPanel.TextColor.DarkGrayYelow:
			text.color = UnitParamPanel.ColorDarkGray;
			text.GetComponent<OutlineV2>().EffectColor = UnitParamPanel.ColorOutlineYellow;
			break;
		case UnitParamPanel.TextColor.DarkGrayLightYellow:
			text.color = UnitParamPanel.ColorDarkGray;
			text.GetComponent<OutlineV2>().EffectColor = UnitParamPanel.ColorOutlineYellowLight;
			break;
		default:
			text.color = UnitParamPanel.ColorWhite;
			text.GetComponent<OutlineV2>().EffectColor = UnitParamPanel.ColorOutlineBright;
			break;
		}
	}

	/// <summary>
	/// If the chosen text is empty, onComplete runs at once and onCompleteIfNextValueNotEmpty never
	/// runs. Otherwise the text moves to the current value's world position over 0.5 s and is then
	/// cleared and put back. The icon then switches to the white material, whose lerp colour fades
	/// from opaque to transparent white over 0.3 s. Finally the icon material is reset and both
	/// callbacks run in order.
	/// </summary>
	public void AnimateUpgrade(Action onComplete, TextV2 nextValueOverride, Action onCompleteIfNextValueNotEmpty = null)
	{
		TextV2 nextValue = (!(nextValueOverride != null)) ? this.nextValue : nextValueOverride;
		if (string.IsNullOrEmpty(nextValue.text))
		{
			onComplete();
			return;
		}
		// Saved so the cleared text can return to its place for later use.
		Vector3 nextValueOrigPos = nextValue.rectTransform.localPosition;
		DG.Tweening.Sequence sequence = DG.Tweening.DOTween.Sequence();
		sequence.Append(nextValue.rectTransform.DOMove(currentValue.rectTransform.position, 0.5f, false).SetEase(Ease.InOutQuad)).AppendCallback(delegate()
		{
			nextValue.text = string.Empty;
			nextValue.rectTransform.localPosition = nextValueOrigPos;
			icon.material = materialWhite;
		});
		sequence.Append(DG.Tweening.DOTween.To(() => Color.white, delegate(Color c)
		{
			this.materialWhite.SetColor(this.idLerpColor, c);
		}, (Color)new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0), 0.3f)).OnComplete(delegate()
		{
			icon.material = null;
			onComplete();
			if (onCompleteIfNextValueNotEmpty != null)
			{
				onCompleteIfNextValueNotEmpty();
			}
		});
	}

	public enum PanelType
	{
		UnitOrBattleItemParam,
		UnitUpgradableParam,
		BattleItemUpgradableParam,
		BuffParam,
		BusParam
	}

	public enum ParamType
	{
		PrepareTime,
		Damage,
		Radius,
		Duration
	}

	public enum TextColor
	{
		White,
		Green,
		Red,
		DarkGrayYelow,
		DarkGrayLightYellow
	}
}
