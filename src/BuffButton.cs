/*
 * A UI button for one buff type that shows its count and light sprite and raises BuffCalled when
 * clicked while the count is positive. Its particle effect runs only while every entry in
 * activeReasons is true. OnEnable, OnDisable and the global menu show and close events each flip
 * one reason through ToggleActiveReason. parentMenu stays null until Init sets it, and
 * OnAnyMenuShowed compares against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BuffButton : MonoBehaviour
{
	public enum ActiveReason
	{
		None,
		ActiveByPanel,
		ActiveByTutorial,
		ActiveByTopMenus,
		ActiveByButtonEnabled
	}

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private Image buffImage;

	[SerializeField]
	private Image lightImage;

	[SerializeField]
	private Button buffButton;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private GameObject buffCircle;

	[SerializeField]
	private TextV2 buffCount;

	[SerializeField]
	private SpriteHolder lightsHolder;

	[SerializeField]
	private ParticleSystem particles;

	[SerializeField]
	private float bottomBalloonOffset;

	private BuffManager.Type buffType;

	private int count;

	private CommonMenu parentMenu;

	/// <summary>
	/// ActiveByButtonEnabled starts false, so particles stay off until OnEnable sets it. None has
	/// no entry here and is rejected by ToggleActiveReason.
	/// </summary>
	private Dictionary<ActiveReason, bool> activeReasons = new Dictionary<ActiveReason, bool> {
		{
			ActiveReason.ActiveByPanel,
			true
		},
		{
			ActiveReason.ActiveByTutorial,
			true
		},
		{
			ActiveReason.ActiveByTopMenus,
			true
		},
		{
			ActiveReason.ActiveByButtonEnabled,
			false
		}
	};

	public event Action<BuffButton> BuffCalled = delegate
	{
	};

	public CanvasGroup CanvasGroup => canvasGroup;

	public Image Image => buffImage;

	public BuffManager.Type Type => buffType;

	public float BottomBalloonOffset => bottomBalloonOffset;

	private void Awake()
	{
		buffButton.onClick.AddListener(OnBuffButtonClicked);
	}

	public void ToggleActiveReason(ActiveReason reason, bool state)
	{
		if (reason == ActiveReason.None)
		{
			throw new Exception("Invalid active reason: " + reason);
		}
		// Only a real change recomputes the flag, so repeated calls with the same state do not
		// restart or stop the particles again.
		if (activeReasons[reason] != state)
		{
			activeReasons[reason] = state;
			// Example: with Panel, Tutorial and ButtonEnabled true but TopMenus false, the flag is
			// false and the particles stop.
			bool flag = activeReasons.All((KeyValuePair<ActiveReason, bool> c) => c.Value);
			particles.gameObject.SetActive(flag);
			if (flag)
			{
				particles.Play();
			}
			else
			{
				particles.Stop();
			}
		}
	}

	private void OnEnable()
	{
		CommonMenu.AnyMenuShowed += OnAnyMenuShowed;
		CommonMenu.AnyMenuClosed += OnAnyMenuClosed;
		ToggleActiveReason(ActiveReason.ActiveByButtonEnabled, state: true);
	}

	private void OnDisable()
	{
		CommonMenu.AnyMenuShowed -= OnAnyMenuShowed;
		CommonMenu.AnyMenuClosed -= OnAnyMenuClosed;
		ToggleActiveReason(ActiveReason.ActiveByButtonEnabled, state: false);
	}

	private void OnAnyMenuShowed()
	{
		CommonMenu currentMenu = MenuManager.Instance.CurrentMenu;
		CommonMenu currentMenu2 = MenuManager.Instance.GetCurrentMenu(MenuManager.MenuPriority.High);
		// The reason is cleared unless the current menu is the parent menu with no high-priority
		// menu above it, or the current menu is a PutItemMenu. Closing any menu restores it
		// unconditionally.
		if ((!(currentMenu != null) || !(currentMenu == parentMenu) || !(currentMenu2 == null)) && !(currentMenu is PutItemMenu))
		{
			ToggleActiveReason(ActiveReason.ActiveByTopMenus, state: false);
		}
	}

	private void OnAnyMenuClosed()
	{
		ToggleActiveReason(ActiveReason.ActiveByTopMenus, state: true);
	}

	public void UpdateCount(int count)
	{
		this.count = count;
		buffCount.text = count.ToString();
	}

	public void Init(BuffManager.Type buffType, int count = 1, CommonMenu parent = null)
	{
		this.buffType = buffType;
		parentMenu = parent;
		UpdateCount(count);
		Colors.SetParticlesStartColor(particles, Colors.BuffColors[buffType]);
		lightImage.sprite = BuffManager.GetBuffLight(buffType, lightsHolder);
		lightImage.SetNativeSize();
		// The animator state is looked up by the enum value's name.
		animator.Play(buffType.ToString());
	}

	public void SetAsActive(bool isActive)
	{
		base.gameObject.SetActive(isActive);
		// A hidden button gets alpha 0 and shows the circle instead.
		canvasGroup.alpha = ((!isActive) ? 0 : 1);
		buffCircle.SetActive(!isActive);
	}

	private void OnBuffButtonClicked()
	{
		// A count of zero or less ignores the click.
		if (count > 0)
		{
			this.BuffCalled(this);
		}
	}

	public void SetScale(int scale)
	{
		// The integer scale is applied uniformly on all three axes.
		Vector3 localScale = Vector3.one * scale;
		buffImage.transform.localScale = localScale;
		particles.transform.localScale = localScale;
	}
}
