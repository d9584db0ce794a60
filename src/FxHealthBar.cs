/*
 * Draws a unit's health and shield as segmented UI bars, one segment per HealthPoints source, each
 * segment sized by that source's share of the summed maximum. Init sets the bar width, builds the
 * segments from the template images and subscribes to each source's Changed event. Each change
 * runs Refresh, which resizes the segments (animated unless a NoAnimationReasons flag is set) and
 * fades the health and shield groups in or out. The hiddenByPreparing and hiddenBySpecial flags
 * feed into Refresh, and toggling them forces an unanimated Refresh so the bars snap to current
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxHealthBar : BaseBattleUI
{

	private const float FadeDuration = 0.1f;

	[SerializeField]
	private CanvasGroup health;

	[SerializeField]
	private RawImage healthBar;

	[SerializeField]
	private CanvasGroup shield;

	[SerializeField]
	private RawImage shieldBar;

	[SerializeField]
	private PrefabInstance pvpBadgeInstance;

	/// <summary>
	/// Segments keyed by the visual bar they belong to (HP or Shield), not by the value type they
	/// read. Init creates both keys, so Refresh needs Init to have run first.
	/// </summary>
	private Dictionary<HealthPoints.ValueType, List<BarPartInfo>> barPartsList;

	/// <summary>
	/// Pixel width left for segments: the bar's total width minus 2.
	/// </summary>
	private int barWidth;

	/// <summary>
	/// Last fade target requested for each group. Both start false to match the zero alpha set in
	/// Init, so a fade starts only when the computed visibility differs from it.
	/// </summary>
	private bool isHealthVisible;

	private bool isShieldVisible;

	private Tweener healthTween;

	private Tweener shieldTween;

	private bool hiddenByPreparing;

	private bool hiddenBySpecial;

	public enum NoAnimationReasons
	{
		None,
		Undead,
		Preparing,
		Special
	}

	/// <summary>
	/// One bar segment: the HealthPoints it reads, the value type it reads from it, its full width,
	/// and the transform and image it resizes and tints.
	/// </summary>
	private class BarPartInfo
	{
		public HealthPoints HP
		{
			get;
			set;
		}

		public float MaxSize
		{
			get;
			set;
		}

		public RectTransform ResizeTransform
		{
			get;
			set;
		}

		public HealthPoints.ValueType LogicalType
		{
			get;
			set;
		}

		public RawImage Image
		{
			get;
			set;
		}

		public TextV2 Label
		{
			get;
			set;
		}

		public Color DefaultColor
		{
			get;
			private set;
		}

		private Sequence tween;

		/// <summary>
		/// While a resize sequence runs, the new color is not applied at once. The sequence's
		/// OnComplete reads DefaultColor when it finishes, so the new color still lands then.
		/// </summary>
		public void SetDefaultColor(Color color)
		{
			DefaultColor = color;
			if (tween == null)
			{
				ApplyDefaultColor();
			}
		}

		/// <summary>
		/// Target width is the current fraction times MaxSize, e.g. 30 of 120 on a 40 px segment
		/// gives 10 px. Unanimated calls snap straight to it. An animated change flashes the image
		/// white, tweens the width over 0.1 s, then fades back to DefaultColor over another 0.1 s.
		/// </summary>
		public void Refresh(bool animate = true)
		{
			float num = HP.GetCurrentInFraction(LogicalType) * MaxSize;
			if (Label != null)
			{
				Label.text = HP.Current.ToString();
			}
			if (!animate)
			{
				TweenUtils.KillAndNull<Sequence>(ref tween, false);
				ApplyDefaultColor();
				ResizeTransform.sizeDelta = new Vector2(num, ResizeTransform.sizeDelta.y);
			}
			else if (num == ResizeTransform.sizeDelta.x)
			{
				// Already at the target width: stop any running flash and restore the default
				// color.
				TweenUtils.KillAndNull<Sequence>(ref tween, false);
				ApplyDefaultColor();
			}
			else
			{
				Image.color = Color.white;
				TweenUtils.KillAndNull<Sequence>(ref tween, false);
				tween = DOTween.Sequence();
				tween.Append(ResizeTransform.DOSizeDelta(new Vector2(num, ResizeTransform.sizeDelta.y), 0.1f));
				tween.Append(Image.DOColor(DefaultColor, 0.1f));
				// Clearing the field on kill lets SetDefaultColor see that no sequence is running.
				tween.OnKill(delegate
				{
					tween = null;
				});
				tween.OnComplete(delegate
				{
					ApplyDefaultColor();
				});
			}
		}

		private void ApplyDefaultColor()
		{
			// Outside production a missing image throws; in production the color change is
			// skipped.
			if (Image == null)
			{
				if (Game.IsProduction)
				{
					return;
				}
				throw new Exception("Image is null. FxHealthBar.ApplyDefaultColor()");
			}
			Image.color = DefaultColor;
		}

		public bool IsEmpty()
		{
			return HP.GetCurrentValue(LogicalType) == 0;
		}

		public bool IsMax()
		{
			int maxValue = HP.GetMaxValue(LogicalType);
			int currentValue = HP.GetCurrentValue(LogicalType);
			return maxValue == currentValue;
		}

		public void KillTween()
		{
			TweenUtils.KillAndNull<Sequence>(ref tween, false);
		}
	}

	/// <summary>
	/// Setting true only makes Refresh return early, so the bar stays as it was. Setting false
	/// redraws without animation, so segments jump to values that changed while hidden.
	/// </summary>
	public bool HiddenByPreparing
	{
		set
		{
			this.hiddenByPreparing = value;
			if (!value)
			{
				this.NoAnimationFlags.Add(FxHealthBar.NoAnimationReasons.Preparing);
				this.Refresh();
				this.NoAnimationFlags.Remove(FxHealthBar.NoAnimationReasons.Preparing);
			}
		}
	}

	/// <summary>
	/// Reasons currently suppressing animation. Refresh animates only while this set is empty, so
	/// overlapping reasons each have to be removed on their own.
	/// </summary>
	private HashSet<FxHealthBar.NoAnimationReasons> noAnimationFlags = new HashSet<FxHealthBar.NoAnimationReasons>();


	public bool HiddenBySpecial
	{
		set
		{
			// Repeating the same value is ignored. A real change redraws without animation:
			// segment widths jump, while the group fades still run.
			if (this.hiddenBySpecial == value)
			{
				return;
			}
			this.hiddenBySpecial = value;
			this.NoAnimationFlags.Add(FxHealthBar.NoAnimationReasons.Special);
			this.Refresh();
			this.NoAnimationFlags.Remove(FxHealthBar.NoAnimationReasons.Special);
		}
	}

	public bool ShowHealthWhenFull
	{
		get;
		set;
	}

	private FxPVPBadge pvpBadge;

	public HashSet<FxHealthBar.NoAnimationReasons> NoAnimationFlags
	{
		get
		{
			return this.noAnimationFlags;
		}
	}

	/// <summary>
	/// Single-source form: the same HealthPoints feeds one health segment reading HP and one shield
	/// segment reading Shield.
	/// </summary>
	public void Init(HealthPoints hp, bool big = false, bool isLeftPVPTeamUnit = false)
	{
		this.Init(new List<HealthPoints>
		{
			hp
		}, new List<HealthPoints>
		{
			hp
		}, HealthPoints.ValueType.HP, HealthPoints.ValueType.Shield, big, isLeftPVPTeamUnit);
	}

	public void Init(IEnumerable<HealthPoints> healthBarParts, IEnumerable<HealthPoints> shieldBarParts, HealthPoints.ValueType healthBarLogicalType, HealthPoints.ValueType shieldBarLogicalType, bool big, bool isLeftPVPTeamUnit = false)
	{
		// Small bars are 20 wide and big ones 60, and segments get 2 fewer pixels, e.g. 58 for a
		// big bar.
		int num = (!big) ? 20 : 60;
		this.barWidth = num - 2;
		RectTransform rectTransform = (RectTransform)base.transform;
		rectTransform.sizeDelta = new Vector2((float)num, rectTransform.sizeDelta.y);
		if (isLeftPVPTeamUnit)
		{
			// The template is recolored before the segments are built, because each segment copies
			// the template color.
			this.healthBar.color = new Color32(0, 136, 189, byte.MaxValue);
		}
		this.health.alpha = 0f;
		this.shield.alpha = 0f;
		this.barPartsList = new Dictionary<HealthPoints.ValueType, List<FxHealthBar.BarPartInfo>>();
		this.barPartsList[HealthPoints.ValueType.HP] = new List<FxHealthBar.BarPartInfo>();
		this.barPartsList[HealthPoints.ValueType.Shield] = new List<FxHealthBar.BarPartInfo>();
		this.InstatiateBarParts(healthBarParts, this.healthBar, this.health.transform, HealthPoints.ValueType.HP, healthBarLogicalType);
		this.InstatiateBarParts(shieldBarParts, this.shieldBar, this.shield.transform, HealthPoints.ValueType.Shield, shieldBarLogicalType);
		foreach (HealthPoints healthPoints in healthBarParts)
		{
			healthPoints.Changed += this.OnHealthChanged;
		}
		// Except skips sources already subscribed as health parts. A shared source, as in the
		// single-source Init, therefore triggers OnHealthChanged once per change rather than
		// twice.
		foreach (HealthPoints healthPoints2 in shieldBarParts.Except(healthBarParts))
		{
			healthPoints2.Changed += this.OnHealthChanged;
		}
	}

	private void OnDisable()
	{
		// Disabled before Init: there are no segment tweens to stop.
		if (this.barPartsList == null)
		{
			return;
		}
		foreach (KeyValuePair<HealthPoints.ValueType, List<FxHealthBar.BarPartInfo>> keyValuePair in this.barPartsList)
		{
			foreach (FxHealthBar.BarPartInfo barPartInfo in keyValuePair.Value)
			{
				barPartInfo.KillTween();
			}
		}
	}

	public void CreatePVPBadge(CreatureTemplate.CreatureType creatureType, UnitTeam unitTeam)
	{
		this.pvpBadge = this.pvpBadgeInstance.GetInstance<FxPVPBadge>();
		this.pvpBadge.Init(creatureType, unitTeam);
	}

	private void InstatiateBarParts(IEnumerable<HealthPoints> healthsList, RawImage template, Transform putTo, HealthPoints.ValueType visualType, HealthPoints.ValueType logicalType)
	{
		// Segments are placed from the template's left and bottom insets. Height is the bar's
		// height minus the bottom inset plus offsetMax.y, which is negative for a top inset.
		float x = template.rectTransform.offsetMin.x;
		float y = template.rectTransform.offsetMin.y;
		float y2 = template.rectTransform.offsetMax.y;
		float y3 = ((RectTransform)base.transform).sizeDelta.y - y + y2;
		int num = healthsList.Count<HealthPoints>();
		// One pixel gap between adjacent segments comes out of the width, and the rest is split by
		// each source's share of the summed maximum. Example: barWidth 58 with maxima 100 and 300
		// leaves 57 px, split as 14.25 and 42.75, with the second segment starting 15.25 px after
		// the first.
		float num2 = (float)this.barWidth - (float)(num - 1);
		float num3 = (float)healthsList.Sum((HealthPoints h) => h.GetMaxValue(logicalType));
		float num4 = x;
		for (int i = 0; i < num; i++)
		{
			RectTransform rectTransform = UnityEngine.Object.Instantiate<RectTransform>(CommonUIPrefabs.Instance.Empty, putTo, false);
			rectTransform.gameObject.name = visualType + "_Part_" + i;
            RectTransform rectTransform2 = rectTransform;
            Vector2 vector = Vector2.zero;
			// Anchors and pivot sit at the bottom-left, so anchoredPosition is the segment's
			// lower-left corner and a growing sizeDelta.x extends it to the right.
			rectTransform.anchorMax = vector;
			rectTransform.anchorMin = vector;
            rectTransform2.pivot = vector;
			HealthPoints healthPoints = healthsList.ElementAt(i);
			float num5 = (float)healthPoints.GetMaxValue(logicalType) / num3 * num2;
			// The segment starts at zero width; the unanimated Refresh below sets its real width.
			rectTransform.sizeDelta = new Vector2(0f, y3);
			rectTransform.anchoredPosition = new Vector2(num4, y);
			num4 += num5 + 1f;
			RawImage rawImage = rectTransform.gameObject.AddComponent<RawImage>();
			rawImage.color = template.color;
			rawImage.raycastTarget = false;
			rectTransform.gameObject.SetActive(true);
			FxHealthBar.BarPartInfo barPartInfo = new FxHealthBar.BarPartInfo();
			barPartInfo.HP = healthPoints;
			barPartInfo.MaxSize = num5;
			barPartInfo.ResizeTransform = rectTransform;
			barPartInfo.LogicalType = logicalType;
			barPartInfo.Image = rawImage;
			barPartInfo.SetDefaultColor(rawImage.color);
			if (Settings.Instance.LocalSave.DebugShowHP && logicalType == HealthPoints.ValueType.HP)
			{
				// Debug value label, made only for segments reading HP. It is parented to the bar
				// itself, not to the segment, so every label gets the same offset.
				GameObject gameObject = new GameObject("Label");
				gameObject.transform.SetParent(base.transform, false);
				TextV2 textV = gameObject.gameObject.AddComponent<TextV2>();
				textV.font = Game.Instance.FontsController.DefaultLibrary.Impact15;
				textV.color = Color.red;
				textV.horizontalOverflow = HorizontalWrapModeV2.Overflow;
				textV.rectTransform.sizeDelta = Vector2.zero;
				textV.alignment = TextAnchor.MiddleCenter;
				textV.rectTransform.anchoredPosition = new Vector2(0f, 8f);
				gameObject.AddComponent<OutlineV2>();
				barPartInfo.Label = textV;
			}
			barPartInfo.Refresh(false);
			this.barPartsList[visualType].Add(barPartInfo);
		}
		// The template is hidden once its copies replace it.
		template.gameObject.SetActive(false);
	}

	private void OnHealthChanged()
	{
		this.Refresh();
	}

	public void ChangeDefaultColor(Color color)
	{
		// Only health-bar segments reading HP are recolored, so with another healthBarLogicalType
		// nothing changes.
		foreach(var barPartInfo in this.barPartsList[HealthPoints.ValueType.HP].Where((FxHealthBar.BarPartInfo bpi) => bpi.LogicalType == HealthPoints.ValueType.HP))
		{
			barPartInfo.SetDefaultColor(color);
		}
	}

	private void Start()
	{
		this.Refresh();
	}

	private void Refresh()
	{
		if (GameController.Instance == null)
		{
			return;
		}
		if (this.hiddenByPreparing)
		{
			return;
		}
		// All returns true on an empty list, so a bar with no health sources counts as empty and
		// is hidden, and an empty shield list counts as no shield.
		bool flag = this.barPartsList[HealthPoints.ValueType.HP].All((FxHealthBar.BarPartInfo p) => p.IsEmpty());
		bool flag2 = this.barPartsList[HealthPoints.ValueType.HP].All((FxHealthBar.BarPartInfo p) => p.IsMax());
		bool flag3 = this.barPartsList[HealthPoints.ValueType.Shield].All((FxHealthBar.BarPartInfo p) => p.IsEmpty());
		if (flag)
		{
			this.Hide();
			return;
		}
		bool animate = !this.NoAnimationFlags.Any<FxHealthBar.NoAnimationReasons>();
		foreach (FxHealthBar.BarPartInfo barPartInfo in this.barPartsList[HealthPoints.ValueType.HP])
		{
			barPartInfo.Refresh(animate);
		}
		// While every shield segment is empty, those segments keep their last width, and the
		// shield group fades out.
		if (!flag3)
		{
			foreach (FxHealthBar.BarPartInfo barPartInfo2 in this.barPartsList[HealthPoints.ValueType.Shield])
			{
				barPartInfo2.Refresh(animate);
			}
		}
		// The shield shows whenever any shield remains and the bar is not special-hidden. Health
		// shows with the shield, or on its own when the bar is not special-hidden and not empty
		// and is either not full or has ShowHealthWhenFull set. Example: full HP with no shield
		// and ShowHealthWhenFull false is hidden; the same with 5 shield shows both groups.
		bool flag4 = !flag3 && !this.hiddenBySpecial;
		bool flag5 = !flag2 || this.ShowHealthWhenFull;
		bool flag6 = flag4 || (!this.hiddenBySpecial && flag5 && !flag);
		if (flag6 != this.isHealthVisible)
		{
			// Any fade still running is killed before the new one starts, so two fades never run
			// against each other.
			TweenUtils.KillAndNull<Tweener>(ref this.healthTween, false);
			this.healthTween = this.health.DOFade((float)((!flag6) ? 0 : 1), 0.1f).OnKill(delegate
			{
				healthTween = null;
			});
			this.isHealthVisible = flag6;
		}
		if (flag4 != this.isShieldVisible)
		{
			TweenUtils.KillAndNull<Tweener>(ref this.shieldTween, false);
			this.shieldTween = this.shield.DOFade((float)((!flag4) ? 0 : 1), 0.1f).OnKill(delegate
			{
				shieldTween = null;
			});
			this.isShieldVisible = flag4;
		}
	}
}
