/*
 * Shows the end-of-battle summary for a weekly event and sends the battle score to the weekly
 * event manager. Awake sets the fixed labels and resets every animated part to hidden or empty,
 * Init takes the scores and starts the send, and Show runs one DOTween sequence: darken, drop the
 * event title, count the score up, then reveal the result panel and OK button. The OK button
 * becomes usable only after the send reports success or failure, and pressing it requests the
 * leaderboard menu and exits the battle.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WallMartBattleMenu : CommonMenu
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

	private ShakeAnimation shakeAnim = new ShakeAnimation();

	private Sequence sequence;

	private bool canShowOkButtonFromRequest;

	private int scoreBeforeBattle;

	private int currentBattleScore;

	private int scoreForLootBox;

	/// <summary>
	/// Call before Show reaches its count-up, since that step converts counter.text to an integer
	/// and Awake sets it to an empty string. The box shows while the pre-battle score is still
	/// below the goal. The badge shows only when this result beats lastBestResult.
	/// </summary>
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
		boxTransform.gameObject.SetActive(scoreBeforeBattle < scoreForLootBox);
		badgeTransform.gameObject.SetActive(currentBattleScore > lastBestResult);
		SetBarFillerSizeDeltaXByPercent((float)scoreBeforeBattle / (float)scoreForLootBox);
		// Subscribing ahead of SendEventBattleResults ensures an immediate reply is not missed;
		// the handlers are removed in CoShowButton once a result arrives.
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
		personalGoalText.text = string.Format("{0}: ", LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.personalGoal"));
		eventNameText.text = LocalizationManager.Instance.Get("weeklyevent.menu.WallMart");
		resultText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.result");
		bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
		okButtonText.text = LocalizationManager.Instance.Get("gui.btn.ok");
		personalGoal.text = string.Empty;
		counter.text = string.Empty;
		playerLevel.text = string.Empty;
		playerNick.text = string.Empty;
		result.text = string.Empty;
		okButton.gameObject.SetActive(false);
		boxTransform.gameObject.SetActive(false);
		badgeTransform.gameObject.SetActive(false);
		barFiller.sizeDelta = Vector2.zero;
		resultPanel.alpha = 0f;
		okButtonCanvasGroup.alpha = 0f;
		fade.color = Color.clear;
		// The title begins at six times normal size so the sequence can shrink it to 0.8 and then
		// settle it at 1.
		eventNameText.transform.localScale = new Vector3(6f, 6f, 1f);
		eventNameText.gameObject.SetActive(false);
		okButton.onClick.AddListener(OnOkButtonClicked);
	}

	public override void Show()
	{
		base.Show();
		// Order of steps: fade to 60% over 0.6s, wait 0.9s, show the title with a star sound,
		// shrink 0.2s, shake content and camera, settle 0.1s, wait 0.6s, count up, then fade in
		// the result panel and the OK button, each after 0.5s.
		sequence = DOTween.Sequence().Append(fade.DOFade(0.6f, 0.6f)).AppendInterval(0.9f)
			.AppendCallback(delegate
			{
				eventNameText.gameObject.SetActive(true);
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
			.Append(DOTween.To(() => Convert.ToInt32(counter.text), delegate(int count)
			{
				counter.text = count.ToString();
				SetBarFillerSizeDeltaXByPercent((float)count / (float)scoreForLootBox);
			}, scoreBeforeBattle + currentBattleScore, 0.2f))
			.AppendInterval(0.5f)
			.Append(resultPanel.DOFade(1f, 0.2f))
			.AppendInterval(0.5f)
			.Append(okButtonCanvasGroup.DOFade(1f, 0.2f))
			.OnKill(delegate
			{
				sequence = null;
			});
	}

	private void OnDestroy()
	{
		TweenUtils.KillAndNull(ref sequence);
	}

	private void SetBarFillerSizeDeltaXByPercent(float percent)
	{
		// Full goal maps to 320 units wide; a ratio of 1.5 gives 480, which is clamped to 320.
		barFiller.sizeDelta = new Vector2(Mathf.Clamp(320f * percent, 0f, 320f), 0f);
	}

	private void PlayRewardMenuCountingSound(int amount)
	{
		// At most five ticks play: 2 points give 2 ticks, 20 points give 5.
		Game.Instance.StartCoroutine(CoPlayRewardMenuCounting((amount <= 4) ? amount : 5));
	}

	/// <summary>
	/// The ticks share roughly 0.4s, e.g. 4 ticks every 0.1s. Zero or negative counts skip the
	/// loop, so no division by zero happens.
	/// </summary>
	private IEnumerator CoPlayRewardMenuCounting(int count)
	{
		for (int i = 0; i < count; i++)
		{
			SoundManager.Instance.TryPlayOn((SoundsCommon m) => m.PlayRewardMenuCounting());
			yield return new WaitForSeconds(0.4f / (float)count);
		}
	}

	/// <summary>
	/// Checks every frame until a send result sets the flag; until then the OK button stays
	/// inactive even when its canvas group is fully visible.
	/// </summary>
	private IEnumerator CoShowButton()
	{
		while (!canShowOkButtonFromRequest)
		{
			yield return null;
		}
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
		// Either result unblocks the OK button; the failure handler below differs only in the clip
		// it plays.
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
		// Requests the leaderboard menu first, then exits the battle with menu loading started.
		MapLoader.RequestMenu(MapLoader.RequestedMenu.LeaderboardMenu);
		GameController.Instance.ExitFromBattle(verdictGUI: false, startLoadMenus: true);
	}
}
