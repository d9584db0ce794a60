/*
 * A clickable reward item in a loot pack. Init grants the reward and spawns its visual, so it must
 * run before DoBubble, which scales that visual. A click disables the button, raises Clicked, then
 * fades the item out and destroys it. Each tween pushes a high frame rate on FpsManager under a
 * key made from the instance id, and pops it in OnKill, so the rate is released however the tween
 * ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class FxLootPackItem : MonoBehaviour
{
	[SerializeField] private CanvasGroup canvasGroup;
	[SerializeField] private Button button;
	[SerializeField] private SingleQuestReward singleRewardPrefab;

	private SingleQuestReward singleReward;
	[field: SerializeField] public QuestReward Reward { get; private set; }
	public CanvasGroup CanvasGroup => canvasGroup;
	public bool IsClicked { get; private set; }
	public event Action<FxLootPackItem> Clicked = a => { };

	private void Start()
	{
		button.onClick.AddListener(OnDownAction);
	}

	public void Init(QuestReward reward, DropManager.RandomSeed seed)
	{
		Reward = reward;
		// The reward is granted here, when the item is set up, not when it is clicked.
		Reward.Give(true, true, seed);
		singleReward = Instantiate(singleRewardPrefab, transform, false);
		singleReward.Init(Reward, true, false, false);
	}

	private void OnDownAction()
	{
		// Disabling the button first keeps a second click from raising Clicked again or starting a
		// second fade.
		button.interactable = false;

		IsClicked = true;
		Clicked(this);

		string sender = $"{GetType().Name}_OnDownAction{GetInstanceID()}";
		FpsManager.Instance.PushHighFps(sender);

		canvasGroup.DOFade(0f, 0.2f)
			.OnComplete(() => Destroy(gameObject))
			.OnKill(() => FpsManager.Instance.PopFps(sender));
	}

	public void DoBubble()
	{
		Vector3 startScale = Vector3.one;
		singleReward.transform.localScale = startScale;

		string sender = $"{GetType().Name}_DoBubble{GetInstanceID()}";
		FpsManager.Instance.PushHighFps(sender);

		// The scale dips to 85% in 0.1 s, then springs back to full size over 0.8 s with an
		// elastic ease.
		DOTween.Sequence()
			.Append(singleReward.transform.DOScale(startScale * 0.85f, 0.1f).SetEase(Ease.OutQuad))
			.Append(singleReward.transform.DOScale(startScale, 0.8f).SetEase(Ease.OutElastic))
			.OnKill(() => FpsManager.Instance.PopFps(sender));
	}
}
