/*
 * Builds the end-of-battle screen for PvP fights. UserFightInit handles a one-on-one fight and
 * RoomFightInit handles a room fight scored by a list of defeated rivals. Each init hides the
 * widgets, grants any reward at once, and then plays a DOTween sequence that reveals the text,
 * then the reward panel, and last the OK button. The OK button leaves the battle. The token handed
 * to PVPManager.EndFightUser is flagged cancelled when the menu is destroyed.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EndPVPBattleMenu : CommonMenu
{
	/// <summary>
	/// Filled in Awake and used as format pieces by the init methods, so Awake must run before
	/// UserFightInit or RoomFightInit.
	/// </summary>
	private string victoryTextTemplate = string.Empty;
	private string loserTextTemplate = string.Empty;
	private string winsTextTemplate = string.Empty;

	[SerializeField]
	private TextV2 mainText;

	[SerializeField]
	private TextV2 dogTagsAmountText;

	[SerializeField]
	private TextV2 rewardText;

	[SerializeField]
	private TextV2 defeateText;

	[SerializeField]
	private TextV2 buttonOkText;

	[SerializeField]
	private RectTransform dogTagPlace;

	[SerializeField]
	private PrefabInstance rewardPanelInstance;

	[SerializeField]
	private Button buttonOk;

	[SerializeField]
	private RawImage fade;

	[SerializeField]
	private CanvasGroup panelReward;

	private RewardPanel rewardPanel;

	/// <summary>
	/// The same instance is passed to PVPManager.EndFightUser, so OnDestroy can flag that request
	/// as cancelled.
	/// </summary>
	private PVPManager.CancellationToken token = new PVPManager.CancellationToken();

	protected override void Awake()
	{
		base.Awake();
		// The reward panel lives inside a PrefabInstance, so the component is fetched once here
		// and reused by both init paths.
		this.rewardPanel = this.rewardPanelInstance.GetInstance<RewardPanel>();
		this.buttonOk.onClick.AddListener(new UnityAction(this.OnButtonOkClicked));
		this.rewardText.text = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Reward");
		this.defeateText.text = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Defeat");
		this.buttonOkText.text = LocalizationManager.Instance.Get("gui.menu.pvp.endBatte.Ok");
		this.victoryTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Victory");
		this.loserTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Loser");
		this.winsTextTemplate = LocalizationManager.Instance.Get("gui.menu.pvp.endBattle.Wins");
	}

	private void OnDestroy()
	{
		// Marks the shared token before the reference is dropped, so the request started in
		// UserFightInit sees Cancel set to true.
		this.token.Cancel = true;
		this.token = null;
	}

	public void UserFightInit(GameController.BattleStateEnum battleState, int league)
	{
		// Only LeftTeamWon counts as a win; every other battle state takes the loss branch.
		if (battleState == GameController.BattleStateEnum.LeftTeamWon)
		{
			SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
			{
				m.Star();
			});
			this.defeateText.gameObject.SetActive(false);
			this.rewardText.gameObject.SetActive(false);
			this.rewardPanelInstance.gameObject.SetActive(false);
			this.panelReward.alpha = 0f;
			this.buttonOk.gameObject.SetActive(false);
			this.mainText.text = string.Format("{0}!", this.victoryTextTemplate);
			// A one-on-one victory always shows exactly one dog tag.
			this.dogTagsAmountText.text = "1";
			QuestReward reward = PVPRewards.Instance.GetReward(PVPRewards.RewardType.EndBattleReward, league);
			// The reward is given before the animation starts, so it is granted even if the
			// sequence never finishes.
			reward.Give(true, true, DropManager.RandomSeed.Common);
			this.rewardPanel.Set(reward, true, false);
			// Assumes the PvP settings hold at least one enemy; the first enemy's id is reported
			// as the opponent.
			PVPManager.Instance.EndFightUser(GameController.Settings.PVPSettings.Enemies[0].UserId, this.token, delegate
			{
			});
			// Timeline: at 1s the reward text and panel appear, and the joined 0.2s fade runs
			// alongside them; the OK button appears 0.5s after the fade ends, at about 1.7s.
			DOTween.Sequence().AppendInterval(1f).AppendCallback(delegate
			{
				this.rewardText.gameObject.SetActive(true);
				this.rewardPanelInstance.gameObject.SetActive(true);
				this.rewardPanel.AnimateNumbers(null);
			}).Join(this.panelReward.DOFade(1f, 0.2f)).AppendInterval(0.5f).AppendCallback(delegate
			{
				this.buttonOk.gameObject.SetActive(true);
			});
		}
		else
		{
			SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
			{
				m.PlayBattleLose();
			});
			// On a loss, the main text and the dog tags stay hidden and only the OK button is
			// revealed, after 1s.
			this.mainText.gameObject.SetActive(false);
			this.rewardText.gameObject.SetActive(false);
			this.rewardPanelInstance.gameObject.SetActive(false);
			this.panelReward.alpha = 0f;
			this.buttonOk.gameObject.SetActive(false);
			this.dogTagPlace.gameObject.SetActive(false);
			DOTween.Sequence().AppendInterval(1f).AppendCallback(delegate
			{
				this.buttonOk.gameObject.SetActive(true);
			});
		}
	}

	public void RoomFightInit(List<string> oldDefeated, List<string> newDefeated, bool lastRivalDefeated, int league)
	{
		// Counts the rivals that are new this fight. For example, old {a,b} and new {a,b,c} give
		// num = 1, while the wins text shows 3.
		int num = 0;
		foreach (string current in newDefeated)
		{
			if (!oldDefeated.Contains(current))
			{
				num++;
			}
		}
		// 153 is 0.6 of 255, the same alpha the DOFade calls below aim for, so the backdrop is
		// already dark when the last rival fell and fades in from clear otherwise.
		this.fade.color = new Color32(0, 0, 0, (byte)(lastRivalDefeated ? 153 : 0));
		// With no defeated rivals at all, the fight is a loss: the screen shows the loser text
		// with no reward and does not report to PVPManager.
		if (newDefeated.Count == 0)
		{
			this.dogTagPlace.gameObject.SetActive(false);
			this.mainText.gameObject.SetActive(false);
			this.rewardText.gameObject.SetActive(false);
			this.rewardPanelInstance.gameObject.SetActive(false);
			this.panelReward.alpha = 0f;
			this.buttonOk.gameObject.SetActive(false);
			this.defeateText.text = this.loserTextTemplate;
			this.defeateText.gameObject.SetActive(false);
			DOTween.Sequence().Append(this.fade.DOFade(0.6f, 0.6f)).AppendCallback(delegate
			{
				this.defeateText.gameObject.SetActive(true);
				SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
				{
					m.PlayBattleLose();
				});
			}).AppendInterval(1f).AppendCallback(delegate
			{
				this.buttonOk.gameObject.SetActive(true);
			});
			return;
		}
		// The player has wins but none are new, so the wins count is shown and reported to the
		// manager, but no reward is given.
		if (num == 0)
		{
			this.dogTagPlace.gameObject.SetActive(false);
			this.defeateText.gameObject.SetActive(false);
			this.rewardText.gameObject.SetActive(false);
			this.rewardPanelInstance.gameObject.SetActive(false);
			this.panelReward.alpha = 0f;
			this.buttonOk.gameObject.SetActive(false);
			this.mainText.gameObject.SetActive(false);
			this.mainText.text = string.Format("{0}: {1}", this.winsTextTemplate, newDefeated.Count);
			PVPManager.Instance.EndFightRoom(newDefeated.ToArray());
			DOTween.Sequence().Append(this.fade.DOFade(0.6f, 0.6f)).AppendCallback(delegate
			{
				this.mainText.gameObject.SetActive(true);
				SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
				{
					m.PVPStarWithoutWin();
				});
			}).AppendInterval(1f).AppendCallback(delegate
			{
				this.buttonOk.gameObject.SetActive(true);
			});
			return;
		}
		this.defeateText.gameObject.SetActive(false);
		this.rewardText.gameObject.SetActive(false);
		this.rewardPanelInstance.gameObject.SetActive(false);
		this.panelReward.alpha = 0f;
		this.buttonOk.gameObject.SetActive(false);
		this.mainText.gameObject.SetActive(false);
		this.mainText.text = string.Format("{0}: {1}", this.winsTextTemplate, newDefeated.Count);
		this.dogTagsAmountText.text = num.ToString();
		this.dogTagPlace.gameObject.SetActive(false);
		QuestReward questReward = new QuestReward();
		// One EndBattleReward per newly defeated rival is summed. For example, num = 2 gives two
		// league rewards combined and granted once.
		for (int i = 0; i < num; i++)
		{
			QuestReward reward = PVPRewards.Instance.GetReward(PVPRewards.RewardType.EndBattleReward, league);
			questReward += reward;
		}
		questReward.Give(true, true, DropManager.RandomSeed.Common);
		this.rewardPanel.Set(questReward, true, false);
		PVPManager.Instance.EndFightRoom(newDefeated.ToArray());
		// Timeline: a 0.6s fade, then the dog tags and text appear; the reward appears at 1.6s
		// with a 0.2s fade, and the OK button at about 2.3s.
		DOTween.Sequence().Append(this.fade.DOFade(0.6f, 0.6f)).AppendCallback(delegate
		{
			this.dogTagPlace.gameObject.SetActive(true);
			this.mainText.gameObject.SetActive(true);
		}).AppendInterval(1f).AppendCallback(delegate
		{
			this.rewardText.gameObject.SetActive(true);
			this.rewardPanelInstance.gameObject.SetActive(true);
			this.rewardPanel.AnimateNumbers(null);
		}).Join(this.panelReward.DOFade(1f, 0.2f)).AppendInterval(0.5f).AppendCallback(delegate
		{
			this.buttonOk.gameObject.SetActive(true);
		}).InsertCallback(0.4f, delegate
		{
			SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
			{
				m.Star();
			});
		});
	}

	private void OnButtonOkClicked()
	{
		// The same exit call is used by PauseMenu.CoExit.
		GameController.Instance.ExitFromBattle(false, true, null);
	}
}
