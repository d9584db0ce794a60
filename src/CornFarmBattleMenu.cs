/*
 * Shows the corn farm weekly event's end-of-battle screen, animating the player's score rising by
 * this battle's result toward a personal goal, then leaving for the leaderboard. Init must run
 * before Show: it stores the scores, fills the texts, subscribes to the weekly event manager's
 * send events and submits the result. Show plays a timed DOTween sequence. Meanwhile a coroutine
 * keeps the OK button hidden until sending succeeds or fails.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CornFarmBattleMenu : CommonMenu
{
	[SerializeField]
	private TextV2 tryCompleteText;

	[SerializeField]
	private TextV2 personalGoalText;

	[SerializeField]
	private TextV2 eventNameText;

	[SerializeField]
	private TextV2 resultText;

	[SerializeField]
	private TextV2 bestText;

	[SerializeField]
	private TextV2 okButtonText;

	[SerializeField]
	private TextV2 personalGoal;

	[SerializeField]
	private TextV2 counter;

	[SerializeField]
	private TextV2 playerLevel;

	[SerializeField]
	private TextV2 playerNick;

	[SerializeField]
	private TextV2 result;

	[SerializeField]
	private Button okButton;

	[SerializeField]
	private Transform boxTransform;

	[SerializeField]
	private Transform badgeTransform;

	[SerializeField]
	private RectTransform barFiller;

	[SerializeField]
	private CanvasGroup resultPanel;

	[SerializeField]
	private CanvasGroup okButtonCanvasGroup;

	[SerializeField]
	private RawImage fade;

	[SerializeField]
	private Transform content;

	[SerializeField]
	private Animator waitingIndicator;

	private Sequence sequence;

	private bool canShowOkButtonFromRequest;

	private int scoreBeforeBattle;

	private int currentBattleScore;

	private int scoreForLootBox;

	private ShakeAnimation shakeAnim = new ShakeAnimation();

	public void Init(int scoreBeforeBattle, int currentBattleScore, int scoreForLootBox, int lastBestResult, string playerNick, string playerLevel)
	{
		this.scoreBeforeBattle = scoreBeforeBattle;
		this.currentBattleScore = currentBattleScore;
		this.scoreForLootBox = scoreForLootBox;
		this.playerNick.text = playerNick;
		this.playerLevel.text = playerLevel;
		counter.text = scoreBeforeBattle.ToString();
		personalGoal.text = scoreForLootBox.ToString();
		result.text = currentBattleScore.ToString();
		// The loot box icon stays visible only if the goal had not been reached before this
		// battle. The badge marks a result above the previous best.
		boxTransform.gameObject.SetActive(scoreBeforeBattle < scoreForLootBox);
		badgeTransform.gameObject.SetActive(currentBattleScore > lastBestResult);
		SetBarFillerSizeDeltaXByPercent((float)scoreBeforeBattle / (float)scoreForLootBox);
		// Handlers are attached before SendEventBattleResults runs so its events reach this menu;
		// CoShowButton detaches them.
		WeeklyEventManager.Instance.StartWaitingIndicator += WeeklyEventManager_StartWaitingIndicator;
		WeeklyEventManager.Instance.ResultsSuccessfullySent += WeeklyEventManager_ResultsSuccessfullySent;
		WeeklyEventManager.Instance.ResultsSendFail += WeeklyEventManager_ResultsSendFail;
		StartCoroutine(CoShowButton());
		WeeklyEventManager.Instance.SendEventBattleResults(currentBattleScore);
	}

	protected override void Awake()
	{
		base.Awake();
		tryCompleteText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.attemptCompleted");
		personalGoalText.text = $"{LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.personalGoal")}: ";
		eventNameText.text = LocalizationManager.Instance.Get("weeklyevent.menu.CornFarm");
		resultText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.result");
		bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
		okButtonText.text = LocalizationManager.Instance.Get("gui.btn.ok");
		personalGoal.text = string.Empty;
		counter.text = string.Empty;
		playerLevel.text = string.Empty;
		playerNick.text = string.Empty;
		result.text = string.Empty;
		okButton.gameObject.SetActive(value: false);
		boxTransform.gameObject.SetActive(value: false);
		badgeTransform.gameObject.SetActive(value: false);
		// Awake resets every part to an empty, transparent state so the Show sequence can reveal
		// each one.
		barFiller.sizeDelta = Vector2.zero;
		resultPanel.alpha = 0f;
		okButtonCanvasGroup.alpha = 0f;
		fade.color = Color.clear;
		// The title starts at six times its size so the Show sequence can shrink it to 0.8 and
		// settle it at 1.
		eventNameText.transform.localScale = new Vector3(6f, 6f, 1f);
		eventNameText.gameObject.SetActive(value: false);
		okButton.onClick.AddListener(OnOkButtonClicked);
	}

	public override void Show()
	{
		base.Show();
		// Timeline, in seconds: the backdrop fades to 0.6 alpha over 0.6, then a 0.9 pause. The
		// title appears with a sound and shrinks over 0.2, the content and camera shake, and the
		// title settles over 0.1. After a 0.6 pause the counter counts up over 0.2. After 0.5 the
		// result panel fades in, and after another 0.5 the OK button group fades in. The counter
		// tween parses its start value from counter.text, which Init sets; empty text would make
		// Convert.ToInt32 throw.
		sequence = DOTween.Sequence().Append(fade.DOFade(0.6f, 0.6f)).AppendInterval(0.9f)
			.AppendCallback(delegate
			{
				eventNameText.gameObject.SetActive(value: true);
				SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
				{
					m.Star();
				});
			})
			.Append(eventNameText.transform.DOScale(new Vector3(0.8f, 0.8f, 1f), 0.2f).SetEase(Ease.OutSine))
			.AppendCallback(delegate
			{
				shakeAnim.Shake(content, content.localPosition, 1);
				GameController.Instance.CameraController.ShakeOnBulletShot();
			})
			.Append(eventNameText.transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear))
			.AppendInterval(0.6f)
			.AppendCallback(delegate
			{
				PlayRewardMenuCountingSound(currentBattleScore);
			})
			.Append(DOTween.To(() => Convert.ToInt32(counter.text), OnCounterChanged, scoreBeforeBattle + currentBattleScore, 0.2f))
			.AppendInterval(0.5f)
			.Append(resultPanel.DOFade(1f, 0.2f))
			.AppendInterval(0.5f)
			.Append(okButtonCanvasGroup.DOFade(1f, 0.2f))
			.OnKill(delegate
			{
				// Keeps the field from holding a finished or killed sequence.
				sequence = null;
			});
	}

	private void OnDestroy()
	{
		TweenUtils.KillAndNull(ref sequence, false);
	}

	private void SetBarFillerSizeDeltaXByPercent(float percent)
	{
		// The bar is 320 units wide when full. For example, 150 of 200 gives 0.75 × 320 = 240, and
		// any ratio above 1 stays at 320.
		barFiller.sizeDelta = new Vector2(Mathf.Clamp(320f * percent, 0f, 320f), 0f);
	}

	private void PlayRewardMenuCountingSound(int amount)
	{
		// Capped at five ticks. It runs on Game.Instance, so disabling this menu does not stop it.
		Game.Instance.StartCoroutine(CoPlayRewardMenuCounting((amount > 4) ? 5 : amount));
	}

	private IEnumerator CoPlayRewardMenuCounting(int count)
	{
		for (int i = 0; i < count; i++)
		{
			SoundManager.Instance.TryPlayOn(delegate(SoundsCommon m)
			{
				m.PlayRewardMenuCounting();
			});
			// The ticks spread over 0.4 s in total. An amount of 3 gives one tick every 0.133 s;
			// 12 is capped to 5, giving one every 0.08 s. Zero or a negative amount runs no loop.
			yield return new WaitForSeconds(0.4f / (float)count);
		}
	}

	private IEnumerator CoShowButton()
	{
		// Polls each frame. Both the success and the failure handler set the flag, so the button
		// appears whichever way the send ends.
		while (!canShowOkButtonFromRequest)
		{
			yield return null;
		}
		// The button's canvas group alpha is raised separately by the Show sequence, so both steps
		// are needed for it to be seen.
		okButton.gameObject.SetActive(canShowOkButtonFromRequest);
		WeeklyEventManager.Instance.StartWaitingIndicator -= WeeklyEventManager_StartWaitingIndicator;
		WeeklyEventManager.Instance.ResultsSuccessfullySent -= WeeklyEventManager_ResultsSuccessfullySent;
		WeeklyEventManager.Instance.ResultsSendFail -= WeeklyEventManager_ResultsSendFail;
	}

	private void WeeklyEventManager_StartWaitingIndicator()
	{
		waitingIndicator.Play(ClipData.HashGreen);
	}

	private void WeeklyEventManager_ResultsSuccessfullySent()
	{
		canShowOkButtonFromRequest = true;
		waitingIndicator.Play(ClipData.HashOk);
	}

	private void WeeklyEventManager_ResultsSendFail()
	{
		canShowOkButtonFromRequest = true;
		waitingIndicator.Play(ClipData.HashFailed);
	}

	private void OnOkButtonClicked()
	{
		// Requests the leaderboard menu before leaving the battle, skipping the common windows and
		// sending battle stats.
		MapLoader.RequestMenu(MapLoader.RequestedMenu.LeaderboardMenu);
		GameController.Instance.ExitFromBattle(needShowCommonWindows: false, isNeedToSendBattleStat: true);
	}

	private void OnCounterChanged(int count)
	{
		counter.text = count.ToString();
		// Uses the same ratio as Init but with the tweened value, so the bar and the counter move
		// together.
		SetBarFillerSizeDeltaXByPercent((float)count / (float)scoreForLootBox);
	}
}
