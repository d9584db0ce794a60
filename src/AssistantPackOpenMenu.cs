/*
 * Plays the opening sequence for a bought assistant pack box. The closed case rises, grows and
 * drops onto the opened-case spot while the background fades in. The animator then plays a clip
 * chosen by box type. When that animator raises its event, an achievement and save are posted and
 * a money explosion spawns. If an unopened pack remains, it is consumed and its generated rewards
 * are handed to the ChestPlace to spawn chests. Init must run before Show so the sprite and box
 * type are set, and the fullscreen button only closes the menu once the chest place reports all
 * chests opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AssistantPackOpenMenu : CommonMenu
{
	private const float FadeDuration = 0.25f;

	[SerializeField]
	private Image background;

	[SerializeField]
	private Image backgroundGradient;

	[SerializeField]
	private Image imageClosedCase;

	[SerializeField]
	private Animator animatorOpenedCase;

	[SerializeField]
	private PrefabInstance chestPlaceInstance;

	[SerializeField]
	private FlyingMoneyExplosion prefabExplosion;

	[SerializeField]
	private SpriteHolder spriteHolderShopBoxesBig;

	/// <summary>
	/// Captured once in Awake so each Show can put the case back at its start before tweening.
	/// </summary>
	private Vector3 imageCaseInitialPos;

	private bool allChestsOpened;

	/// <summary>
	/// Stops repeated close clicks from sending rewards or starting the fade twice.
	/// </summary>
	private bool isClosingMenu;

	private AnimationEventHandler animatorOpenedCaseHandler;

	private ChestPlace chestPlace;

	private Shop.Box boxType;

	protected override void Awake()
	{
		base.Awake();
		base.FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);
		imageCaseInitialPos = imageClosedCase.transform.localPosition;
		animatorOpenedCaseHandler = animatorOpenedCase.GetComponent<AnimationEventHandler>();
		chestPlace = chestPlaceInstance.GetInstance<ChestPlace>();
	}

	public override void Show()
	{
		base.Show();
		// Restored here because DoCloseMenu fades the CanvasGroup to zero.
		GetComponent<CanvasGroup>().alpha = 1f;
		allChestsOpened = false;
		isClosingMenu = false;
		MapController.Instance.ToggleUI(MapController.MapUIStates.BlackCamera);
		Animate();
	}

	/// <summary>
	/// Left empty, so the back key does nothing and only the fullscreen button closes the menu.
	/// </summary>
	public override void OnBackKeyPressed()
	{
	}

	public override void Hide()
	{
		base.Hide();
		base.gameObject.SetActive(false);
		RaiseHideFinished();
	}

	private void OnEnable()
	{
		chestPlace.AllChestsOpened += OnAllChestsOpened;
		// Added here and removed in OnDisable, so reactivating the menu does not attach the
		// handler twice.
		animatorOpenedCaseHandler.AnimationEvent = (AnimationEventHandler.AnimationEventDelegate)Delegate.Combine(animatorOpenedCaseHandler.AnimationEvent, new AnimationEventHandler.AnimationEventDelegate(OnOpenCaseAnimationFinished));
	}

	private void OnDisable()
	{
		// Unity's overloaded equality also treats a destroyed ChestPlace as null here.
		if ((UnityEngine.Object)chestPlace != (UnityEngine.Object)null)
		{
			chestPlace.AllChestsOpened -= OnAllChestsOpened;
		}
		animatorOpenedCaseHandler.AnimationEvent = (AnimationEventHandler.AnimationEventDelegate)Delegate.Remove(animatorOpenedCaseHandler.AnimationEvent, new AnimationEventHandler.AnimationEventDelegate(OnOpenCaseAnimationFinished));
	}

	public void Init(Shop.Box boxType)
	{
		this.boxType = boxType;
		// The sprite key comes from the enum name, so LegBox gives "box_LegBox"; the animator
		// state in OnSequenceCompleted follows the same naming.
		imageClosedCase.sprite = spriteHolderShopBoxesBig.GetSprite("box_" + boxType.ToString());
		imageClosedCase.SetNativeSize();
	}

	private void Animate()
	{
		background.color = Colors.TransparantWhite;
		backgroundGradient.color = Colors.TransparantWhite;
		imageClosedCase.gameObject.SetActive(true);
		imageClosedCase.transform.localPosition = imageCaseInitialPos;
		imageClosedCase.transform.localScale = Vector3.one;
		animatorOpenedCase.gameObject.SetActive(false);
		animatorOpenedCase.GetComponent<Image>().color = Color.white;
		// The same key is popped in OnKill, so both strings must stay identical.
		FpsManager.Instance.PushHighFps(GetType().Name + "_Animate");
		// The rise of 120 takes 0.25s and the drop to 80 above the opened case takes 0.2s, ending
		// at 0.45s. Scale and X move span that whole 0.45s. The fall sound starts at 0.4s, just
		// before landing.
		DOTween.Sequence().Append(imageClosedCase.transform.DOLocalMoveY(imageCaseInitialPos.y + 120f, 0.25f).SetEase(Ease.OutCirc)).Append(imageClosedCase.transform.DOLocalMoveY(animatorOpenedCase.transform.localPosition.y + 80f, 0.2f).SetEase(Ease.OutQuad))
			.InsertCallback(0.4f, PlaySoundChestFall)
			.Insert(0f, imageClosedCase.transform.DOScale(2f, 0.45f))
			.Insert(0f, imageClosedCase.transform.DOLocalMoveX(animatorOpenedCase.transform.localPosition.x, 0.45f))
			.Insert(0f, background.DOFade(1f, 0.25f))
			.Insert(0f, backgroundGradient.DOFade(1f, 0.25f))
			.OnComplete(OnSequenceCompleted)
			.OnKill(delegate
			{
				FpsManager.Instance.PopFps(GetType().Name + "_Animate");
			});
	}

	private void PlaySoundChestFall()
	{
		SoundManager.Instance.TryPlayOn(delegate(SoundsMap m)
		{
			m.PlayChestFall();
		});
	}

	private void OnSequenceCompleted()
	{
		imageClosedCase.gameObject.SetActive(false);
		animatorOpenedCase.gameObject.SetActive(true);
		// Starting at normalized time 0 on layer 0 restarts the clip on every Show.
		animatorOpenedCase.Play("CaseOpen_" + boxType.ToString(), 0, 0f);
	}

	private void OnOpenCaseAnimationFinished()
	{
		AchievementService.Instance.Post(Achievement.OpenMilitaryPack, 1);
		SaveGame.SaveGameService.Instance.SaveUserData("AssistantPackOpenMenu.CoPlayAnimations", SaveGame.SaveGameService.SaveMode.LocalAndServer, false);
		PlayExplosion();
		// From this point chest spawning begins after 0.1s and the case fade after 0.3s.
		StartCoroutine(CoAnimateChestPlace());
		StartCoroutine(CoFadeCase());
	}

	private void PlayExplosion()
	{
		FlyingMoneyExplosion flyingMoneyExplosion = UnityEngine.Object.Instantiate(prefabExplosion);
		flyingMoneyExplosion.gameObject.SetActive(true);
		flyingMoneyExplosion.transform.SetParent(base.transform, false);
		flyingMoneyExplosion.transform.localPosition = new Vector3(0f, -110f, 0f);
	}

	private DropManager.RandomSeed GetBoxSeed()
	{
		switch (boxType)
		{
		case Shop.Box.Shop_Box1:
			return DropManager.RandomSeed.PackRewards;
		case Shop.Box.LegBox:
			return DropManager.RandomSeed.LegBoxRewards;
		default:
			// Only these two box types map to a seed, so any other type makes CoAnimateChestPlace
			// throw.
			throw new Exception();
		}
	}

	private IEnumerator CoAnimateChestPlace()
	{
		yield return new WaitForSeconds(0.1f);
		// With no unopened pack left, nothing is consumed and no chests are spawned.
		if (Shop.Instance.GetUnopenedAssistantPacksCount(boxType) > 0)
		{
			Shop.Instance.AddUnopenedPack(boxType, -1);
			chestPlace.gameObject.SetActive(true);
			DropManager.RandomSeed seed = GetBoxSeed();
			PossibleRewards boxRewards = Shop.Instance.GetBoxRewards(boxType);
			int chestCountInBoxPack = Shop.Instance.GetChestCountInBoxPack(boxType);
			// The same seed drives both generating the config list and resolving it into rewards.
			List<PossibleRewards.ConfigData> rewards = boxRewards.GenerateList(chestCountInBoxPack, seed);
			List<QuestReward> rewards2 = boxRewards.Resolve(rewards, seed);
			chestPlace.Prepare();
			chestPlace.AnimateChestsMove = true;
			chestPlace.GiveRewardAndSpawnChests(rewards2, ChestPlace.GetChestPositions(chestCountInBoxPack), seed);
		}
	}

	private IEnumerator CoFadeCase()
	{
		yield return new WaitForSeconds(0.3f);
		// The opened case is dimmed to 40% opacity, not hidden.
		animatorOpenedCase.GetComponent<Image>().DOFade(0.4f, 0.3f);
	}

	private void OnAllChestsOpened()
	{
		allChestsOpened = true;
	}

	private void OnFullscreenCloseButtonClicked()
	{
		if (allChestsOpened)
		{
			DoCloseMenu();
		}
	}

	private void DoCloseMenu()
	{
		if (!isClosingMenu)
		{
			isClosingMenu = true;
			MapController.Instance.ToggleUI(MapController.MapUIStates.Default);
			chestPlace.SendAllRewards(false);
			// The delay grows with chest count: five chests give 0.75s before the 0.25s fade, and
			// then RaiseMenuClosed fires.
			GetComponent<CanvasGroup>().DOFade(0f, 0.25f).SetDelay(0.15f * Shop.Instance.GetChestCountInBoxPack(boxType))
				.OnComplete(RaiseMenuClosed);
		}
	}
}
