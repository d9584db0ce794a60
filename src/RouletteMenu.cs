/*
 * Roulette window that builds the wheel and lever from the scriptable asset, spins when the lever
 * is snapped by hand, and hands the prize out on claim. Awake restores a reward picked in an
 * earlier session by snapping the lever and turning the wheel straight to its angle. A manual snap
 * selects a reward, starts the spin tween, records the launch date and hides Back. TryClaim runs
 * from both claim buttons and from Hide. needSyncOnHide makes Hide request a server sync after a
 * spin or a claim.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RouletteMenu : WindowMenu {
	[SerializeField] private RouletteScriptable assetScriptable;
	[SerializeField] private RectTransform holderController = null;
	[SerializeField] private RectTransform holderLever = null;
	[SerializeField] private Button buttonClaim = null;

	[SerializeField] private TextV2 labelButtonBack;
	[SerializeField] private Button buttonBack;

	[SerializeField] private RectTransform holderChestPlace = null;
	[SerializeField] private MaterialGroupReplacer canvasMaterialReplacer = null;
	[SerializeField] private Button fullScreenClaim = null;

	private Material canvasMaterialCopy;

	private Tween fadeCanvasTween;

	private RouletteTweens rouletteTweens;

	private bool needSyncOnHide;

	public RouletteController Controller { get; private set; }
	public RouletteLever Lever { get; private set; }

	protected override void Awake() {
		base.Awake();

		Controller = Instantiate(assetScriptable.PrefabController, holderController, false);
		Controller.Init(holderChestPlace);
		Controller.ResetRotation();
		Controller.CreateRewards(RouletteManager.Instance.RewardsConfig.QuestRewardsClone);
		Controller.CreateLamps();
		Controller.ToggleCanvasFade += OnToggleCanvasFade;

		// True here only if a reward was selected earlier and never cleared.
		bool rotationAvailable = RouletteManager.Instance.NextWinRewardID != RouletteManager.UndefinedID;
		if (!rotationAvailable) {
			Controller.Lighting.SwitchMode(Roulette.Lighting.Initial);
		}

		Lever = Instantiate(assetScriptable.PrefabLever, holderLever);
		// The lever gets a callback rather than a value, so it asks the manager for availability
		// each time.
		Lever.Init(IsRotationAvailable);
		Lever.DisabledPositionReached += OnDisabledPositionReached;

		rouletteTweens = new RouletteTweens();
		rouletteTweens.Init(Controller);

		// A private copy lets the fade edit its color without changing the shared asset; OnDestroy
		// destroys the copy.
		canvasMaterialCopy = Instantiate(assetScriptable.CanvasFadeMaterial);
		canvasMaterialReplacer.Material = canvasMaterialCopy;

		if (rotationAvailable) {
			SetupRewardForClaim();
		}

		buttonClaim.onClick.AddListener(OnButtonClaimClicked);

		fullScreenClaim.gameObject.SetActive(false);
		// Hidden until the canvas fade turns on, and shares the claim handler with the regular
		// button.
		fullScreenClaim.onClick.AddListener(OnButtonClaimClicked);

		labelButtonBack.text = LocalizationManager.Instance.Get("gui.btn.back");
		buttonBack.onClick.AddListener(OnButtonCloseClick);
	}

	private void OnButtonCloseClick() {
		// Back is deactivated once a spin starts, so closing through it does nothing during the
		// spin.
		if (!buttonBack.gameObject.activeSelf) {
			return;
		}
		RaiseMenuClosed();
	}

	/// <summary>
	/// Reaching the disabled position means the lever moved while rotation was unavailable.
	/// Production builds only warn; other builds throw.
	/// </summary>
	private void OnDisabledPositionReached() {
		if (Game.IsProduction) {
			WarningMessageManager.Instance.ShowMessage("FAILED TO ROTATE!");
		} else {
			throw new Exception("Roulette: Unexpected case. Rotating is unavilable but lever disabled position reached.");
		}
	}

	private bool IsRotationAvailable() {
		return RouletteManager.Instance.IsFeatureAvailable;
	}

	public override void Show() {
		base.Show();

		MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar);
	}

	public override void Hide() {
		base.Hide();

		// Claims any prize that is ready, so closing the window without pressing Claim still
		// grants it.
		TryClaim();

		if (needSyncOnHide) {
			SyncManager.Instance.Synchronize(false);
		}
	}

	private void OnEnable() {
		Lever.LeverSnappedManual += OnLeverSnappedManual;
		MapController.Instance.ToggleUI(MapController.MapUIStates.BlackCamera);
		// Pushed under the type name; OnDisable pops the same key, so the two must stay paired.
		FpsManager.Instance.PushHighFps(GetType().Name);
	}

	private void OnDisable() {
		Lever.LeverSnappedManual -= OnLeverSnappedManual;
		// OnDisable also runs during destruction, so the map instance is checked before use.
		if (MapController.Instance != null) {
			MapController.Instance.ToggleUI(MapController.MapUIStates.Default);
		}
		FpsManager.Instance.PopFps(GetType().Name);
	}

	/// <summary>
	/// Order matters: Rotate reads the destination angle, so the reward must be selected first.
	/// Recording the launch after selection keeps the feature available through the pending ID.
	/// </summary>
	private void OnLeverSnappedManual() {
		DebugUtils.Log();
		RouletteManager.Instance.SelectNextReward();
		rouletteTweens.Rotate();
		SoundManager.Instance.TryPlayOn<SoundsRoulette>(m => m.PlayRouletteRoll());
		buttonBack.gameObject.SetActive(false);
		RouletteManager.Instance.SetLastLaunchNow();
		needSyncOnHide = true;
	}

	private void OnButtonClaimClicked() {
		if (TryClaim()) {
			RaiseMenuClosed();
		}
	}

	/// <summary>
	/// Does nothing until the controller reports it is ready. Clearing the pending reward stops the
	/// next open from restoring the same prize.
	/// </summary>
	private bool TryClaim() {
		if (!Controller.ReadyToClaim) {
			return false;
		}
		DebugUtils.Log("ReadyToClaim");
		Controller.GiveCentralReward();
		Lever.UnSnapLever();
		Controller.Lighting.SwitchMode(Roulette.Lighting.Initial);
		RouletteManager.Instance.ClearNextReward();
		needSyncOnHide = true;
		return true;
	}

	private void SetupRewardForClaim() {
		Lever.SnapLever();
		// Zero extra turns puts the wheel directly on the prize, with no spin animation.
		float destinationAngle = RouletteManager.Instance.GetDestinationAngleForNextReward(0);
		Controller.SetRotation(destinationAngle);
		Controller.Lighting.SwitchMode(Roulette.Lighting.RewardInitial);
		Controller.PlaceCentralReward(false);
	}

	private void OnToggleCanvasFade(bool active) {
		if (active) {
			Controller.Lighting.SwitchMode(Roulette.Lighting.Freeze);
		} else {
			Controller.Lighting.SwitchMode(Roulette.Lighting.Initial);
		}
		// When turning on, alpha goes from 0 to 0.71 over 0.5 seconds; when turning off, it goes
		// from 0.71 to 0.
		Color currentColor = new Color(0, 0.098f, 0.302f, 0.0f);
		float destAlpha = 0.71f;
		if (active) {
			if (!canvasMaterialReplacer.enabled) {
				canvasMaterialReplacer.enabled = true;
			}
		} else {
			currentColor.a = destAlpha;
			destAlpha = 0.0f;
		}
		canvasMaterialCopy.SetColor(Colors.LerpColor.Id, currentColor);

		// Killing the running fade keeps two tweens from writing the same color; OnKill clears the
		// field.
		TweenUtils.KillAndNull(ref fadeCanvasTween);
		fadeCanvasTween = DOTween.To(() => currentColor.a,
			c => {
				currentColor.a = c;
				canvasMaterialCopy.SetColor(Colors.LerpColor.Id, currentColor);
			},
			destAlpha, 0.5f)
			.OnComplete(() => {
				// The replacer is switched off only after a fade-out finishes, so the fade stays
				// visible until it ends.
				if (!active && canvasMaterialReplacer.enabled) {
					canvasMaterialReplacer.enabled = false;
				}
			})
			.OnKill(() => {
				fadeCanvasTween = null;
			});
		fullScreenClaim.gameObject.SetActive(active);
	}

	protected override void OnDestroy() {
		rouletteTweens.Dispose();
		rouletteTweens = null;
		TweenUtils.KillAndNull(ref fadeCanvasTween);
		if (canvasMaterialReplacer.enabled) {
			canvasMaterialReplacer.enabled = false;
		}
		if (SoundManager.Instance != null) {
			SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsRoulette);
		}
		Destroy(canvasMaterialCopy);
		canvasMaterialCopy = null;
		base.OnDestroy();
	}
}
