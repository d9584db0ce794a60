/*
 * Runs the in-battle pause overlay. Awake wires the buttons and builds a RetryButtonsController
 * with the stamina cost of the current battle, and OnEnable and OnDisable subscribe and
 * unsubscribe it. Show pauses the battle, pushes a 30 fps cap keyed by the type name, and sets the
 * title for the game mode. Hide undoes these steps. The menu button locks the menu and leaves
 * through a per-mode coroutine, each of which ends in CoExit.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PauseMenu : CommonMenu
{
	[SerializeField]
	[FormerlySerializedAs("_textLevelName")]
	private TextV2 textLevelName;

	[SerializeField]
	[FormerlySerializedAs("_textLevelNumber")]
	private TextV2 textPaused;

	[SerializeField]
	[FormerlySerializedAs("_buttonMenu")]
	private Button buttonMenu;

	[FormerlySerializedAs("_buttonResume")]
	[SerializeField]
	private Button buttonResume;

	[SerializeField]
	private TextV2 buttonMenuText;

	[SerializeField]
	private TextV2 buttonResumeText;

	[SerializeField]
	private PrefabInstance missionComplexityText;

	[SerializeField]
	private PrefabInstance retryStaminaButtonHolder;

	[SerializeField]
	private PrefabInstance retryVideoButtonHolder;

	private RetryStaminaButton retryStaminaButton;

	private RetryVideoButton retryVideoButton;

	private RetryButtonsController retryButtonsController;

	/// <summary>
	/// Set once in Awake; Show and Hide use it to decide whether the fuel bar is shown or disabled.
	/// </summary>
	private bool isCampaign;

	protected override void Awake()
	{
		base.Awake();
		this.buttonMenu.onClick.AddListener(new UnityAction(this.OnButtonMenuClicked));
		this.buttonResume.onClick.AddListener(new UnityAction(this.OnButtonResumeClicked));
		this.retryStaminaButton = this.retryStaminaButtonHolder.GetInstance<RetryStaminaButton>();
		this.retryVideoButton = this.retryVideoButtonHolder.GetInstance<RetryVideoButton>();
		this.retryButtonsController = new RetryButtonsController(this.retryStaminaButton, this.retryVideoButton, this);
		int staminaReward;
		if (GameController.Settings.Mode == GameController.Mode.Campaign)
		{
			MissionInfo mission = GameController.Settings.Mission;
			// Additional (side) missions use the side-battle stamina cost, and all other missions
			// use the normal battle cost.
			staminaReward = ((!mission.IsAdditional) ? WebConfigParams.Instance.StaminaSpendBattle : WebConfigParams.Instance.StaminaSpendSideBattle);
			this.isCampaign = true;
		}
		else
		{
			// Every non-campaign mode falls back to the normal battle stamina cost.
			staminaReward = WebConfigParams.Instance.StaminaSpendBattle;
			this.isCampaign = false;
		}
		this.retryButtonsController.Init(staminaReward, this.isCampaign);
	}

	private void OnEnable()
	{
		// Unity runs Awake before the first OnEnable, so the controller already exists here.
		this.retryButtonsController.Subscribe();
	}

	private void OnDisable()
	{
		this.retryButtonsController.Unsubscribe();
	}

	public override void Show()
	{
		YAdsController.ShowBanner("POSITION_TOP");
		YAdsController.ShowInsert(1, "点击暂停弹出 100%弹出");
		base.Show();
		// The key must match PopFps in Hide and OnDestroy so the same cap is removed.
		FpsManager.Instance.PushFps(typeof(PauseMenu).Name, 30);
		SoundManager.Instance.TryPlayOn(delegate(SoundsCommon m)
		{
			m.MenuShow();
		});
		GameController.Instance.IsBattlePaused = true;
		this.textPaused.text = LocalizationManager.Instance.Get("gui.menu.pause.title");
		this.buttonMenuText.text = LocalizationManager.Instance.Get("gui.btn.menu");
		this.buttonResumeText.text = LocalizationManager.Instance.Get("gui.btn.resume");
		switch (GameController.Settings.Mode)
		{
		case GameController.Mode.Campaign:
		{
			MissionInfo mission = GameController.Settings.Mission;
			int id = mission.Id;
			this.textLevelName.text = LocalizationManager.Instance.Get("mission.id" + id);
			this.missionComplexityText.GetInstance<MissionComplexityText>().InitForMission(mission, MissionComplexityText.Format.BattleMenus);
			break;
		}
		case GameController.Mode.PvP:
			this.missionComplexityText.gameObject.SetActive(false);
			// The PvP title reuses the "mission.id194" text as a format string and fills in the
			// current league.
			this.textLevelName.text = string.Format(LocalizationManager.Instance.Get("mission.id" + 194), GameController.Settings.PVPSettings.CurrentLeague);
			break;
		case GameController.Mode.CornFarm:
			this.textLevelName.text = LocalizationManager.Instance.Get("weeklyEvent.cornFarm.pauseMenuTitle");
			this.missionComplexityText.GetInstance<MissionComplexityText>().SetActive(false);
			break;
		case GameController.Mode.WallMart:
			this.textLevelName.text = LocalizationManager.Instance.Get("weeklyEvent.wallMart.pauseMenuTitle");
			this.missionComplexityText.GetInstance<MissionComplexityText>().SetActive(false);
			break;
		case GameController.Mode.Xmas:
			this.textLevelName.text = LocalizationManager.Instance.Get("weeklyEvent.xmas.pauseMenuTitle");
			this.missionComplexityText.GetInstance<MissionComplexityText>().SetActive(false);
			break;
		case GameController.Mode.Rage:
			this.textLevelName.text = LocalizationManager.Instance.Get("weeklyEvent.rage.pauseMenuTitle");
			this.missionComplexityText.GetInstance<MissionComplexityText>().SetActive(false);
			break;
		}
		// Refreshed on every Show, because the retry state can change between pauses.
		this.retryButtonsController.UpdateButtons();
		if (this.isCampaign)
		{
			MenuManager.Instance.ShowBar(MenuManager.Bar.FuelBar);
		}
	}

	public override void Hide()
	{
		base.Hide();
		FpsManager.Instance.PopFps(typeof(PauseMenu).Name);
		SoundManager.Instance.TryPlayOn(delegate(SoundsCommon m)
		{
			m.MenuShow();
		});
		GameController.Instance.IsBattlePaused = false;
		// The menu deactivates itself before RaiseHideFinished, so listeners see it already
		// hidden.
		base.gameObject.SetActive(false);
		// When exiting the battle has already started, the fuel bar is left as it is.
		if (this.isCampaign && !GameController.Instance.ExitProcessStarted)
		{
			MenuManager.Instance.DisableBar(MenuManager.Bar.FuelBar);
		}
		base.RaiseHideFinished();
	}

	private void OnButtonMenuClicked()
	{
		Debug.Log("PauseMenu.OnButtonMenuClicked:::::::::::::" + GameController.Settings.Mode);
		// Locks the menu before the exit coroutine starts, so the mode handlers below run with the
		// menu already locked.
		base.Lock();
		switch (GameController.Settings.Mode)
		{
		case GameController.Mode.Campaign:
			YAdsController.ShowInsert(2, "主界面 弹出30%");
			base.StartCoroutine(this.CoExitFromCampaign());
			break;
		case GameController.Mode.PvP:
			base.StartCoroutine(this.CoExitFromPVP());
			break;
		case GameController.Mode.CornFarm:
		case GameController.Mode.WallMart:
		case GameController.Mode.Xmas:
		case GameController.Mode.Rage:
			base.StartCoroutine(this.CoExit());
			break;
		}
	}

	private IEnumerator CoExit()
	{
		// Waits one frame before leaving the battle.
		yield return null;
		GameController.Instance.ExitFromBattle(false, true, null);
		yield break;
	}

	private IEnumerator CoExitFromPVP()
	{
		// In room mode with at least one won battle, the defeated rivals are reported before
		// leaving, as RoomFightInit does on the end screen.
		if (GameController.Settings.PVPSettings.CurrentMode == PVPBattleSettings.BattleMode.Room && GameController.Settings.PVPSettings.WonBattles.Count >= 1)
		{
			PVPManager.Instance.EndFightRoom(GameController.Settings.PVPSettings.NewDefeatedUserIds.ToArray());
		}
		yield return base.StartCoroutine(this.CoExit());
		yield break;
	}

	private IEnumerator CoExitFromCampaign()
	{
		// The cast truncates the base health percentage; for example, 57.8 is recorded as 57.
		MissionsStorage.Instance.AddMissionExit(GameController.Settings.Mission.Id, (int)GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent);
		yield return base.StartCoroutine(this.CoExit());
		yield break;
	}

	private void OnButtonResumeClicked()
	{
		Debug.Log("PauseMenu.OnButtonResumeClicked:::::::::::::");
		// Resume only raises the closed event; unpausing happens in Hide.
		base.RaiseMenuClosed();
	}

	private void OnDestroy()
	{
		// Pops the same key so a cap pushed by Show is not left behind if the menu is destroyed
		// while shown.
		FpsManager.Instance.PopFps(typeof(PauseMenu).Name);
	}
}
