/*
 * Shows the unit or battle item about to be placed and lets the player drag its icon. On release
 * it raises UnitIconDropped with the raycast under the pointer, and callers then run one of the
 * coroutines to tween the icon home or to a target. Pointer-down, drag start and each move
 * animation push a high-FPS request keyed by the type name. Pointer-up, drag end, the animation's
 * kill callback or OnDisable pop it. IsAnimating keeps two move tweens from running at once.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JetBrains.Annotations;

[UsedImplicitly]
public class TeamMenuPanelUnitToUse : MonoBehaviour
{
	public const float IconMoveTweenDuration = 0.35f;

	[SerializeField] private TextV2 caption;
	[SerializeField] private Image imageUnit;
	[SerializeField] private TextV2 cost;
	[SerializeField] private SpriteHolder spriteHolderUnits;
	[SerializeField] private SpriteHolder spriteHolderBattleItems;
	[SerializeField] private DragEvents dragEvents;
	[SerializeField] private RectTransform goldenLight;

	private Vector3 dragStartPos;
	private DG.Tweening.Tween tweenScale;
	private DG.Tweening.Tween tweenMoveIcon;

	private PointerEvents pointerEvents;

	public event Action<RaycastResult> UnitIconDropped = a => { };

	public CreatureTemplate.CreatureType UnitId { get; private set; }

	public bool IsAnimating { get; private set; }

	private void Awake()
	{
		caption.text = LocalizationManager.Instance.Get("gui.menu.team.unittouse.caption");

		dragEvents.BeginDrag.AddListener(OnBeginDrag);
		dragEvents.Drag.AddListener(OnDrag);
		dragEvents.EndDrag.AddListener(OnEndDrag);

		pointerEvents = dragEvents.gameObject.AddComponent<PointerEvents>();
		pointerEvents.PointerDown.AddListener(OnPointerDown);
		pointerEvents.PointerUp.AddListener(OnPointerUp);
	}

	private void Start()
	{
		// Records the home position that OnDisable and CoAnimateIconToInitialPosition return the
		// icon to.
		dragStartPos = dragEvents.transform.localPosition;
	}

	public void OnDisable()
	{
		// Skipped while dragStartPos is still zero, for example when the object is disabled before
		// Start has run.
		if (dragStartPos != Vector3.zero && dragEvents != null)
			dragEvents.transform.localPosition = dragStartPos;

		TweenUtils.KillAndNull(ref tweenScale, true);
		TweenUtils.KillAndNull(ref tweenMoveIcon, false);

		// Balances any push left open by an interrupted drag or animation, and resets IsAnimating
		// because both tweens have just been killed.
		FpsManager.Instance.PopFps(GetType().Name);
		IsAnimating = false;
	}

	public void Init(CreatureTemplate.CreatureType unitId)
	{
		UnitId = unitId;
		imageUnit.sprite = GetSprite(unitId);

		var unitCost = UnitsManager.Instance.GetUnitCost(unitId);
		cost.text = unitCost.Amount.ToString();
		cost.color = Colors.ActiveBattleButtonColors[unitCost.Resource];
		goldenLight.gameObject.SetActive(UnitsManager.Instance.GetUpgradeCategory(UnitId) == CreatureTemplate.CreatureUpgradeCategory.Golden);
	}

	private Sprite GetSprite(CreatureTemplate.CreatureType unitId)
	{
		if (UnitsManager.IsHumanPerson(unitId))
			return spriteHolderUnits.GetSprite(unitId.ToString());

		return spriteHolderBattleItems.GetSprite(unitId.ToString());
	}

	private void OnPointerDown(PointerEventData data)
	{
		FpsManager.Instance.PushHighFps(GetType().Name);
	}

	private void OnPointerUp(PointerEventData data)
	{
		// While a move animation runs, its OnKill callback does the pop, so popping here too would
		// release the request early.
		if (!IsAnimating)
			FpsManager.Instance.PopFps(GetType().Name);
	}

	private void OnBeginDrag(PointerEventData eventData)
	{
		TweenUtils.KillAndNull(ref tweenMoveIcon, false);
		FpsManager.Instance.PushHighFps(GetType().Name);
		// With raycasts off on the dragged text, pointerCurrentRaycast at drag end reports what
		// lies under the icon rather than the icon itself.
		dragEvents.GetComponent<TextV2>().raycastTarget = false;

		var rt = (RectTransform)dragEvents.transform;
		// The icon starts at 85% size and springs back to full size over half a second.
		rt.transform.localScale = Vector3.one * 0.85f;
		tweenScale = rt.DOScale(1f, 0.5f)
			.SetEase(DG.Tweening.Ease.OutElastic)
			.OnKill(() => { tweenScale = null; });
	}

	private void OnDrag(PointerEventData eventData)
	{
		var rt = (RectTransform)dragEvents.transform;

		Vector2 p;
		// Converts the pointer's screen position into the parent's local space, so the icon
		// follows the pointer.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(
			(RectTransform)rt.parent,
			eventData.position,
			eventData.pressEventCamera,
			out p
		);
		rt.localPosition = p;
	}

	private void OnEndDrag(PointerEventData eventData)
	{
		FpsManager.Instance.PopFps(GetType().Name);
		UnitIconDropped(eventData.pointerCurrentRaycast);
		dragEvents.GetComponent<TextV2>().raycastTarget = true;

		TweenUtils.KillAndNull(ref tweenScale, true);
	}

	public IEnumerator CoAnimateIconToInitialPosition()
	{
		ThrowIfAnimating();
		IsAnimating = true;
		FpsManager.Instance.PushHighFps(GetType().Name);
		bool killed = false;

		tweenMoveIcon = dragEvents.transform.DOLocalMove(dragStartPos, IconMoveTweenDuration)
			.OnKill(() =>
			{
				tweenMoveIcon = null;
				FpsManager.Instance.PopFps(GetType().Name);
				IsAnimating = false;
				killed = true;
			});

		// DOTween kills a tween when it completes by default, so this loop ends on completion or
		// on an earlier kill. Either way the OnKill cleanup runs first.
		while (!killed)
			yield return null;
	}

	public IEnumerator CoAnimateIconToPosition(Vector3 worldPos)
	{
		// A move already in progress is killed first, so that its OnKill cleanup clears
		// IsAnimating before the check below.
		if (IsAnimating)
			TweenUtils.KillAndNull(ref tweenMoveIcon, false);

		ThrowIfAnimating();
		IsAnimating = true;
		FpsManager.Instance.PushHighFps(GetType().Name);

		// The target arrives in world space but is tweened with DOLocalMove, so it is converted
		// into the icon's parent space.
		var localPos = dragEvents.transform.parent.InverseTransformPoint(worldPos);

		bool killed = false;
		tweenMoveIcon = dragEvents.transform.DOLocalMove(localPos, IconMoveTweenDuration)
			.SetEase(DG.Tweening.Ease.OutBack)
			.OnKill(() =>
			{
				tweenMoveIcon = null;
				FpsManager.Instance.PopFps(GetType().Name);
				IsAnimating = false;
				killed = true;
			});

		while (!killed)
			yield return null;
	}

	private void ThrowIfAnimating()
	{
		if (IsAnimating)
			throw new InvalidOperationException(nameof(TeamMenuPanelUnitToUse) + ".IsAnimating is true");
	}
}
