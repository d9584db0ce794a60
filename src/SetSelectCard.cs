/*
 * Shows one set as a selection card: its title, star progress, unlock requirement, set reward and
 * either an enter button or a claim button. Every refresh first reloads state from SetManager and
 * MissionsStorage, then applies texts, locked material, reward panel and visibility from those
 * values. Coming-soon cards use zeroed state. Entering is passed back to the owner through the
 * callback given at Init, and claiming gives the reward and then refreshes the card.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SetSelectCard : MonoBehaviour
{
	public enum CardMode
	{
		None,
		Default,
		ComingSoon
	}

	[SerializeField]
	private TextV2 starBarContent;

	[SerializeField]
	private TextV2 title;

	[SerializeField]
	private TextV2 btnEnterContent;

	[SerializeField]
	private TextV2 textCollect;

	[SerializeField]
	private TextV2 textToUnlock;

	[SerializeField]
	private TextV2 completeLabel;

	[SerializeField]
	private TextV2 claimDescription;

	[SerializeField]
	private TextV2 needStars;

	[SerializeField]
	private TextV2 comingSoon;

	[SerializeField]
	private RectTransform starBar;

	[SerializeField]
	private RectTransform completeHolder;

	[SerializeField]
	private Image setTitleImage;

	[SerializeField]
	private VerticalLayoutGroup lockedInfo;

	[SerializeField]
	private Button btnEnter;

	[SerializeField]
	private PrefabInstance claimButton;

	[SerializeField]
	private Image setImage;

	[SerializeField]
	private Button bigEnterButton;

	[SerializeField]
	private PrefabInstance rewardPanel;

	[SerializeField]
	private RectTransform claimHolder;

	[SerializeField]
	private Sprite setTitleSpriteEven;

	[SerializeField]
	private Sprite setTitleSpriteUneven;

	[SerializeField]
	private SpriteHolder setImages;

	[SerializeField]
	private MaterialGroupReplacer setImageMaterialReplacer;

	private bool inited;

	private Action<SetSelectCard> enterToSet;

	private QuestReward reward;

	private bool setUnlocked;

	private bool haveRewardToClaimNow;

	private int earnedStarsInSet;

	private int maxStarsInSet;

	private int neededStars;

	private bool setRewardClaimed;

	private Sprite setBackground;

	public int SetId { get; private set; }

	public CardMode Mode { get; private set; }

	/// <summary>
	/// Can run only once, because it adds button listeners; calling it again would register
	/// duplicates, so a repeat call only logs a warning.
	/// </summary>
	public void Init(int setId, Action<SetSelectCard> enterToSet, CardMode mode)
	{
		if (inited)
		{
			Debug.LogWarning("Trying to init set select card more then 1 time", this);
			return;
		}
		inited = true;
		SetId = setId;
		this.enterToSet = enterToSet;
		Mode = mode;
		bigEnterButton.onClick.AddListener(OnBtnEnterClicked);
		btnEnter.onClick.AddListener(OnBtnEnterClicked);
		claimButton.GetInstance<GreenButton>().onClick.AddListener(OnClaimRewardClick);
		claimHolder.gameObject.SetActive(value: true);
		UpdateCard();
	}

	/// <summary>
	/// Re-enabling an initialised card reloads its state, so progress made elsewhere is shown.
	/// </summary>
	private void OnEnable()
	{
		if (inited)
		{
			UpdateCard();
		}
	}

	private void UpdateCard()
	{
		// State must be loaded first, because all the following steps read those fields.
		UpdateCurrentStateVariables();
		UpdateTexts();
		UpdateImageMaterial();
		UpdateRewardPanel();
		starBar.gameObject.SetActive(setUnlocked);
		completeHolder.gameObject.SetActive(setRewardClaimed);
		// Odd set ids use the uneven title sprite, even ids the even one, so neighbouring cards
		// alternate.
		setTitleImage.sprite = ((SetId % 2 != 0) ? setTitleSpriteUneven : setTitleSpriteEven);
		lockedInfo.gameObject.SetActive(!setUnlocked && Mode == CardMode.Default);
		// Enter and claim are mutually exclusive: while a reward waits, only the claim button is
		// shown.
		btnEnter.gameObject.SetActive(setUnlocked && !haveRewardToClaimNow);
		claimButton.gameObject.SetActive(haveRewardToClaimNow);
		setImage.sprite = setBackground;
		comingSoon.gameObject.SetActive(Mode == CardMode.ComingSoon);
	}

	private void UpdateCurrentStateVariables()
	{
		// Any mode other than Default or ComingSoon, including None, throws.
		switch (Mode)
		{
		case CardMode.Default:
			reward = SetManager.Instance.ExtractReward(SetId);
			setUnlocked = SetManager.Instance.IsSetUnlocked(SetId);
			haveRewardToClaimNow = SetManager.Instance.IsHaveRewardForClaimNow(SetId);
			earnedStarsInSet = MissionsStorage.Instance.GetEarnedStars(SetId);
			maxStarsInSet = MissionsStorage.Instance.GetMaxStars(SetId);
			neededStars = SetManager.Instance.GetStarsNeeded(SetId);
			setRewardClaimed = SetManager.Instance.IsSetRewardClaimed(SetId);
			break;
		case CardMode.ComingSoon:
			reward = null;
			setUnlocked = false;
			haveRewardToClaimNow = false;
			earnedStarsInSet = 0;
			maxStarsInSet = 0;
			neededStars = 0;
			setRewardClaimed = false;
			break;
		default:
			throw new Exception("Undefined card mode: " + Mode);
		}
		// Every mode, coming-soon included, needs a sprite named "set" plus the id, for example
		// "set3"; a missing sprite throws.
		if (!setImages.TryGetSprite("set" + SetId, out setBackground))
		{
			throw new Exception("Not found background, set: " + SetId);
		}
	}

	private void UpdateTexts()
	{
		starBarContent.text = $"{earnedStarsInSet}/{maxStarsInSet}";
		title.text = LocalizationManager.Instance.Get("menu.SetSelect.Title") + " " + SetId;
		btnEnterContent.text = LocalizationManager.Instance.Get("menu.SetSelect.EnterButton");
		textCollect.text = LocalizationManager.Instance.Get("menu.SetSelect.Collect");
		textToUnlock.text = LocalizationManager.Instance.Get("menu.SetSelect.ToUnlock");
		completeLabel.text = LocalizationManager.Instance.Get("menu.SetSelect.Complete");
		claimDescription.text = LocalizationManager.Instance.Get("menu.SetSelect.ClaimDescription");
		comingSoon.text = LocalizationManager.Instance.Get("menu.SetSelect.ComingSoon");
		needStars.text = $"{neededStars}";
	}

	/// <summary>
	/// The replacer ends up enabled only for locked sets. An enabled replacer is switched off
	/// before the check, so for a locked set it goes through disable and enable again.
	/// </summary>
	private void UpdateImageMaterial()
	{
		if (setImageMaterialReplacer.enabled)
		{
			setImageMaterialReplacer.enabled = false;
		}
		if (!setUnlocked)
		{
			setImageMaterialReplacer.enabled = true;
		}
	}

	private void UpdateRewardPanel()
	{
		// The reward preview and its description appear only for an unlocked set whose reward has
		// not yet been claimed.
		bool flag = setUnlocked && !setRewardClaimed;
		rewardPanel.gameObject.SetActive(flag);
		claimDescription.gameObject.SetActive(flag);
		if (flag)
		{
			rewardPanel.GetInstance<RewardPanel>().Set(reward);
		}
	}

	private void OnBtnEnterClicked()
	{
		enterToSet?.Invoke(this);
	}

	private void OnClaimRewardClick()
	{
		// The button is hidden before the reward is given. The reward is marked as given and the
		// claim is recorded before the flying animation starts. The final refresh reloads the
		// state, which shows the completion holder.
		claimButton.gameObject.SetActive(false);
		reward.Give(animate: true, markAsGiven: true, DropManager.RandomSeed.Common);
		SetManager.Instance.ClaimReward(SetId);
		rewardPanel.GetInstance<RewardPanel>().AnimateFlyingReward(reward, null);
		UpdateCard();
	}

	/// <summary>
	/// Leaves the material replacer disabled when the card is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		if (setImageMaterialReplacer.enabled)
		{
			setImageMaterialReplacer.enabled = false;
		}
	}
}
