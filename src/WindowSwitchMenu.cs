/*
 * A swipeable window that shows one content panel and keeps two clones of it, one to the left and
 * one to the right, inside a shared container. Drag deltas from the swipe handler move the
 * container, with rubber-band damping in any direction the subclass does not allow. When a drag is
 * released or an arrow is clicked, the three panel references rotate and the panel positions
 * shift, so the container ends up offset and is then tweened back to zero. Subclasses decide the
 * allowed directions through CanMoveLeft/CanMoveRight and refill panels in InitContent. Awake must
 * run before Show or Hide, because it creates and positions the clones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WindowSwitchMenu : WindowMenu
{
	/// <summary>
	/// Gap added in GetDistanceBetweenContent; distanceBetweenContent is cached in Awake, so
	/// changing this later only matters to code that calls GetDistanceBetweenContent again.
	/// </summary>
	private float extraDistanceBetweenContent = 15f;

	private const float SwitchTime = 0.3f;

	private const float DistanceToSwitchCard = 12f;

	private const float RubberDistance = 63f;

	[SerializeField]
	private RectTransform menuBackground;

	[SerializeField]
	private RectTransform content;

	[SerializeField]
	private CommonContent currentContent;

	[SerializeField]
	private SwitchMenuScroll swipeHandler;

	[SerializeField]
	private Button leftSwitchArrow;

	[SerializeField]
	private Button rightSwitchArrow;

	private CommonContent leftContent;

	private CommonContent rightContent;

	/// <summary>
	/// +1 after moving to the left panel, -1 after moving to the right one, 0 when no switch
	/// happened; multiplied by the spacing when OnContentFlickEnded is raised.
	/// </summary>
	private int contentShiftSign;

	/// <summary>
	/// Spacing between panel centres, cached once by InitContentPosition during Awake.
	/// </summary>
	private float distanceBetweenContent;

	/// <summary>
	/// True while the snap-back tween runs; drags, releases and arrow clicks are ignored until its
	/// OnComplete clears it.
	/// </summary>
	private bool isFlickFeedbackActive;

	/// <summary>
	/// True between ShowCompleted and Hide; ActivateCurrentContent and DeactivateCurrentContent do
	/// nothing outside that span.
	/// </summary>
	private bool isShowing;

	/// <summary>
	/// Key for FpsManager push/pop, unique per subclass because it includes the runtime type name.
	/// </summary>
	private string fpsSenderName;

	/// <summary>
	/// Raised with the horizontal delta actually applied, which is damped when a direction is
	/// disallowed.
	/// </summary>
	public event Action<float> OnContentFlick = delegate
	{
	};

	/// <summary>
	/// Arguments are the signed shift (±spacing, or 0 for a plain snap-back) and the tween
	/// duration, 0.3.
	/// </summary>
	public event Action<float, float> OnContentFlickEnded = delegate
	{
	};

	protected CommonContent CurrentContent
	{
		get
		{
			return currentContent;
		}
	}

	protected float ExtraDistanceBetweenContent
	{
		set
		{
			extraDistanceBetweenContent = value;
		}
	}

	public bool SwipeDeny { get; protected set; }

	/// <summary>
	/// Lazily clones currentContent under the container and keeps the clone inactive; Awake forces
	/// creation through Contents, so the leftContent field is non-null afterwards.
	/// </summary>
	protected CommonContent LeftContent
	{
		get
		{
			if (leftContent == null)
			{
				leftContent = UnityEngine.Object.Instantiate(currentContent);
				leftContent.transform.SetParent(content, false);
				leftContent.gameObject.SetActive(false);
			}
			return leftContent;
		}
	}

	protected CommonContent RightContent
	{
		get
		{
			if (rightContent == null)
			{
				rightContent = UnityEngine.Object.Instantiate(currentContent);
				rightContent.transform.SetParent(content, false);
				rightContent.gameObject.SetActive(false);
			}
			return rightContent;
		}
	}

	/// <summary>
	/// Enumerating this creates both clones as a side effect.
	/// </summary>
	private IEnumerable<CommonContent> Contents
	{
		get
		{
			yield return currentContent;
			yield return LeftContent;
			yield return RightContent;
		}
	}

	/// <summary>
	/// Defaults to false, so the base class never switches panels.
	/// </summary>
	protected virtual bool CanMoveLeft()
	{
		return false;
	}

	protected virtual bool CanMoveRight()
	{
		return false;
	}

	/// <summary>
	/// Called right after the references rotate and before the arrows and side panels are
	/// refreshed, so a subclass can fill the panels for their new roles.
	/// </summary>
	protected virtual void InitContent()
	{
	}

	/// <summary>
	/// Runs when a move finishes and pops the high frame rate pushed when the tween started.
	/// </summary>
	protected virtual void InitContentAfterMove()
	{
		FpsManager.Instance.PopFps(fpsSenderName);
	}

	/// <summary>
	/// Resets the container x to 0 and refreshes the arrows and side panel visibility before the
	/// base show starts.
	/// </summary>
	public override void Show()
	{
		InitArrows();
		SetLeftContentObjectActive(true);
		SetRightContentObjectActive(true);
		content.localPosition = new Vector3(0f, content.localPosition.y, content.localPosition.z);
		base.Show();
	}

	public override void ShowCompleted()
	{
		// Must be set before ActivateCurrentContent, which checks it.
		isShowing = true;
		swipeHandler.IsEnabled = true;
		ActivateCurrentContent();
	}

	public override void Hide()
	{
		base.Hide();
		swipeHandler.IsEnabled = false;
		leftContent.gameObject.SetActive(false);
		rightContent.gameObject.SetActive(false);
		// Deactivation happens before isShowing is cleared; in the reverse order it would be
		// skipped.
		DeactivateCurrentContent();
		isShowing = false;
	}

	protected override void Awake()
	{
		// For a subclass named Foo this gives "WindowSwitchMenu_Foo".
		fpsSenderName = typeof(WindowSwitchMenu).Name + "_" + GetType().Name;
		base.Awake();
		OnContentFlickEnded += WindowSwitchMenu_OnContentFlickEnded;
		leftSwitchArrow.onClick.AddListener(OnLeftSwitchArrow);
		rightSwitchArrow.onClick.AddListener(OnRightSwitchArrow);
		base.FullscreenCloseButtonClicked.AddListener(base.RaiseMenuClosed);
		swipeHandler.OnFlick += OnFlick;
		swipeHandler.OnFlickEnded += OnFlickEnded;
		// Creates both clones, hooks their close events and gives each panel the swipe handler;
		// InitContentPosition must follow because it uses the clones.
		foreach (CommonContent content in Contents)
		{
			content.OnContentClosed += base.RaiseMenuClosed;
			content.SwipeHandler = swipeHandler;
		}
		InitContentPosition();
	}

	protected override void OnDestroy()
	{
		FpsManager.Instance.PopFps(fpsSenderName);
		base.OnDestroy();
	}

	private void WindowSwitchMenu_OnContentFlickEnded(float arg1, float arg2)
	{
		// Every snap tween raises OnContentFlickEnded and so pushes high FPS here;
		// InitContentAfterMove pops it again.
		FpsManager.Instance.PushHighFps(fpsSenderName);
	}

	/// <summary>
	/// With a canvas width of 1920, a background width of 800 and an extra gap of 15, this gives
	/// 960 + 400 + 15 = 1375; without screen dependence it gives 800 + 15 = 815.
	/// </summary>
	public virtual float GetDistanceBetweenContent(bool isScreenSizeDepends = true)
	{
		RectTransform rectTransform = MapController.Instance.CanvasHUD.transform as RectTransform;
		if (isScreenSizeDepends)
		{
			return rectTransform.sizeDelta.x / 2f + menuBackground.sizeDelta.x / 2f + extraDistanceBetweenContent;
		}
		return menuBackground.sizeDelta.x + extraDistanceBetweenContent;
	}

	private void InitContentPosition()
	{
		distanceBetweenContent = GetDistanceBetweenContent();
		leftContent.transform.localPosition = new Vector3(0f - distanceBetweenContent, leftContent.transform.localPosition.y, leftContent.transform.localPosition.z);
		rightContent.transform.localPosition = new Vector3(distanceBetweenContent, rightContent.transform.localPosition.y, rightContent.transform.localPosition.z);
	}

	protected void InitArrows()
	{
		// Each arrow is visible only for a direction the subclass allows.
		leftSwitchArrow.gameObject.SetActive(CanMoveLeft());
		rightSwitchArrow.gameObject.SetActive(CanMoveRight());
	}

	private void SetLeftContentObjectActive(bool active)
	{
		// Shown only when requested and the move is allowed.
		leftContent.gameObject.SetActive(active && CanMoveLeft());
	}

	private void SetRightContentObjectActive(bool active)
	{
		rightContent.gameObject.SetActive(active && CanMoveRight());
	}

	/// <summary>
	/// Rubber band: when dragging toward a disallowed side, the delta is scaled by the remaining
	/// room out of 63, divided by 100. At x = 0, a delta of 10 becomes 6.3; at x = 50, it becomes
	/// 1.3; beyond ±63, the drag is ignored.
	/// </summary>
	private void OnFlick(Vector2 currentPosition, Vector2 delta)
	{
		if (isFlickFeedbackActive || SwipeDeny)
		{
			return;
		}
		float num = delta.x;
		if (delta.x > 0f && !CanMoveLeft())
		{
			leftContent.gameObject.SetActive(false);
			if (content.localPosition.x > 63f)
			{
				return;
			}
			float num2 = (63f - content.localPosition.x) / 100f;
			num = Mathf.Max(0f, delta.x * num2);
		}
		if (delta.x < 0f && !CanMoveRight())
		{
			rightContent.gameObject.SetActive(false);
			if (content.localPosition.x < -63f)
			{
				return;
			}
			float num3 = (63f + Mathf.Min(0f, content.localPosition.x)) / 100f;
			num = Mathf.Min(0f, delta.x * num3);
		}
		content.localPosition += new Vector3(num, 0f, 0f);
		this.OnContentFlick(num);
	}

	private void OnFlickEnded()
	{
		// Reset first, so an early return or a release without a switch reports no shift.
		contentShiftSign = 0;
		if (isFlickFeedbackActive || SwipeDeny)
		{
			return;
		}
		bool isContentSwitched = false;
		// A positive offset above 12 means the left panel was pulled into view.
		if (content.localPosition.x > 12f && CanMoveLeft())
		{
			contentShiftSign = 1;
			isContentSwitched = true;
			SoundManager.Instance.TryPlayOn((SoundsCommon m) => m.MenuShow());
			// Rotation: the old left becomes current, the old right is reused as the new left, and
			// the old current becomes right. Positions move from -d, +d, 0 to 0, -d, +d, and the
			// container moves by -d, so nothing jumps on screen (for example 30 becomes 30 -
			// 1375).
			CommonContent commonContent = currentContent;
			DeactivateCurrentContent();
			currentContent = leftContent;
			leftContent = rightContent;
			rightContent = commonContent;
			InitContent();
			InitArrows();
			SetLeftContentObjectActive(true);
			SetRightContentObjectActive(true);
			currentContent.transform.localPosition += new Vector3(distanceBetweenContent, 0f, 0f);
			leftContent.transform.localPosition += new Vector3(0f - distanceBetweenContent * 2f, 0f, 0f);
			rightContent.transform.localPosition += new Vector3(distanceBetweenContent, 0f, 0f);
			content.localPosition += new Vector3(0f - distanceBetweenContent, 0f, 0f);
		}
		else if (content.localPosition.x < -12f && CanMoveRight())
		{
			contentShiftSign = -1;
			isContentSwitched = true;
			SoundManager.Instance.TryPlayOn((SoundsCommon m) => m.MenuShow());
			CommonContent commonContent2 = currentContent;
			DeactivateCurrentContent();
			currentContent = rightContent;
			rightContent = leftContent;
			leftContent = commonContent2;
			InitContent();
			InitArrows();
			SetLeftContentObjectActive(true);
			SetRightContentObjectActive(true);
			currentContent.transform.localPosition += new Vector3(0f - distanceBetweenContent, 0f, 0f);
			leftContent.transform.localPosition += new Vector3(0f - distanceBetweenContent, 0f, 0f);
			rightContent.transform.localPosition += new Vector3(distanceBetweenContent * 2f, 0f, 0f);
			content.localPosition += new Vector3(distanceBetweenContent, 0f, 0f);
		}
		// Only an exact zero skips the tween and finishes at once.
		if (content.localPosition.x != 0f)
		{
			isFlickFeedbackActive = true;
			// After 0.3 s, the flag is cleared, the move is finalized, and the new panel is
			// activated only if a switch happened.
			content.transform.DOLocalMoveX(0f, 0.3f).OnComplete(delegate
			{
				isFlickFeedbackActive = false;
				InitContentAfterMove();
				if (isContentSwitched)
				{
					ActivateCurrentContent();
				}
			});
			this.OnContentFlickEnded((float)contentShiftSign * distanceBetweenContent, 0.3f);
		}
		else
		{
			InitContentAfterMove();
			if (isContentSwitched)
			{
				ActivateCurrentContent();
			}
		}
	}

	/// <summary>
	/// Performs the same rotation as a rightward release but does not check CanMoveLeft; InitArrows
	/// hides this arrow when moving left is not allowed.
	/// </summary>
	protected void OnLeftSwitchArrow()
	{
		contentShiftSign = 1;
		if (isFlickFeedbackActive)
		{
			return;
		}
		SoundManager.Instance.TryPlayOn((SoundsCommon m) => m.MenuShow());
		CommonContent commonContent = currentContent;
		DeactivateCurrentContent();
		currentContent = leftContent;
		leftContent = rightContent;
		rightContent = commonContent;
		InitContent();
		InitArrows();
		SetLeftContentObjectActive(true);
		SetRightContentObjectActive(true);
		currentContent.transform.localPosition += new Vector3(distanceBetweenContent, 0f, 0f);
		leftContent.transform.localPosition += new Vector3(0f - distanceBetweenContent * 2f, 0f, 0f);
		rightContent.transform.localPosition += new Vector3(distanceBetweenContent, 0f, 0f);
		content.localPosition += new Vector3(0f - distanceBetweenContent, 0f, 0f);
		if (content.localPosition.x != 0f)
		{
			isFlickFeedbackActive = true;
			content.transform.DOLocalMoveX(0f, 0.3f).OnComplete(delegate
			{
				isFlickFeedbackActive = false;
				InitContentAfterMove();
				ActivateCurrentContent();
			});
			this.OnContentFlickEnded((float)contentShiftSign * distanceBetweenContent, 0.3f);
		}
		else
		{
			InitContentAfterMove();
			ActivateCurrentContent();
		}
	}

	/// <summary>
	/// Mirror of OnLeftSwitchArrow: the old right becomes current and the container shifts by
	/// +spacing before tweening back.
	/// </summary>
	protected void OnRightSwitchArrow()
	{
		contentShiftSign = -1;
		if (isFlickFeedbackActive)
		{
			return;
		}
		SoundManager.Instance.TryPlayOn((SoundsCommon m) => m.MenuShow());
		CommonContent commonContent = currentContent;
		DeactivateCurrentContent();
		currentContent = rightContent;
		rightContent = leftContent;
		leftContent = commonContent;
		InitContent();
		InitArrows();
		SetLeftContentObjectActive(true);
		SetRightContentObjectActive(true);
		currentContent.transform.localPosition += new Vector3(0f - distanceBetweenContent, 0f, 0f);
		leftContent.transform.localPosition += new Vector3(0f - distanceBetweenContent, 0f, 0f);
		rightContent.transform.localPosition += new Vector3(distanceBetweenContent * 2f, 0f, 0f);
		content.localPosition += new Vector3(distanceBetweenContent, 0f, 0f);
		if (content.localPosition.x != 0f)
		{
			isFlickFeedbackActive = true;
			content.transform.DOLocalMoveX(0f, 0.3f).OnComplete(delegate
			{
				isFlickFeedbackActive = false;
				InitContentAfterMove();
				ActivateCurrentContent();
			});
			this.OnContentFlickEnded((float)contentShiftSign * distanceBetweenContent, 0.3f);
		}
		else
		{
			InitContentAfterMove();
			ActivateCurrentContent();
		}
	}

	/// <summary>
	/// While not showing, nothing happens, so a switch made before ShowCompleted is activated later
	/// by ShowCompleted.
	/// </summary>
	private void ActivateCurrentContent()
	{
		if (isShowing)
		{
			Unlock();
			currentContent.Activate();
		}
	}

	private void DeactivateCurrentContent()
	{
		if (isShowing)
		{
			Lock();
			currentContent.Deactivate();
		}
	}
}
