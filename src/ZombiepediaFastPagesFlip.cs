/*
 * Plays a fast multi-page flip animation for the zombiepedia book, then removes itself. Init
 * stores the flip settings and starts one coroutine. The coroutine first renders four page
 * snapshots through the parent menu's shared page renderer and camera. It then builds a cover plus
 * paired front and back page graphics, asks the parent to switch to the destination page, and
 * moves the pages with a per-frame speed rule until the first page lands. At the end the current
 * pages are marked visited, and Dispose releases the textures, invokes the caller's callback and
 * destroys this object.
 */
using System;
using System.Collections;
using UnityEngine;

public class ZombiepediaFastPagesFlip : MonoBehaviour, IDisposable
{
	[SerializeField]
	private ZombiepediaScriptable scriptable;

	private RenderTexture blankPageTextureLeft;

	private RenderTexture blankPageTextureRight;

	private RenderTexture originTextureLeft;

	private RenderTexture originTextureRight;

	private ZombiepediaPageGraphics[] pages;

	private ZombiepediaPageGraphics pageCover;

	private ZombiepediaMenu parent;

	private IEnumerator processFlip;

	private int pageCount;

	/// <summary>
	/// Sign of the flip: a positive value flips forward, with pages moving from rotation 1 to -1;
	/// anything else flips backward, from -1 to 1.
	/// </summary>
	private int direction;

	private int destinationPageId;

	private Action onDestroyAction;

	private bool IsFlipForward
	{
		get
		{
			return direction > 0;
		}
	}

	private void Awake()
	{
		// The same key, the type name, is popped in OnDestroy, so the high frame rate request
		// lasts while this object exists.
		FpsManager.Instance.PushHighFps(GetType().Name);
	}

	private void OnDestroy()
	{
		FpsManager.Instance.PopFps(GetType().Name);
	}

	/// <summary>
	/// pageCount is the number of turning sheets, and destinationPageId is passed to the parent's
	/// FlipToPage once the snapshots are ready.
	/// </summary>
	public void Init(ZombiepediaMenu parent, Action onDestroy, int pageCount, int direction, int destinationPageId)
	{
		this.parent = parent;
		this.pageCount = pageCount;
		this.direction = direction;
		this.destinationPageId = destinationPageId;
		onDestroyAction = onDestroy;
		ToNextNewUnit();
	}

	private void ToNextNewUnit()
	{
		// A second start would run another coroutine over the same fields and textures, so it is
		// rejected; processFlip is cleared only after the animation and Dispose have run.
		if (processFlip != null)
		{
			throw new InvalidOperationException("Trying to show zombiepedia fast flip effect more than 1 time");
		}
		processFlip = ProcessFlip();
		StartCoroutine(processFlip);
	}

	/// <summary>
	/// Order matters: the renderers need the snapshot textures from InitBlankPage, and FlipPages
	/// needs the renderers.
	/// </summary>
	private IEnumerator ProcessFlip()
	{
		yield return InitBlankPage();
		InitRenderers();
		yield return FlipPages();
		ZombiepediaManager.Instance.MarkCurrentPagesAsVisited();
		Dispose();
		processFlip = null;
	}

	private IEnumerator FlipPages()
	{
		if (IsFlipForward)
		{
			// The cover and the top front page are put at rest on the starting side (1 forward, -1
			// backward) before the parent switches its own pages to the destination.
			pageCover.SetRotateValue(1f, ZombiepediaMenu.PageSideType.Right, false);
			pages[pageCount - 1].SetRotateValue(1f, ZombiepediaMenu.PageSideType.Right, false);
		}
		else
		{
			pageCover.SetRotateValue(-1f, ZombiepediaMenu.PageSideType.Left, false);
			pages[pageCount - 1].SetRotateValue(-1f, ZombiepediaMenu.PageSideType.Left, false);
		}
		parent.FlipToPage(destinationPageId);
		// The destination spread is in PageTextures only once the parent stops rendering; the side
		// the pages land on (index 2, left, forward; 3, right, backward) goes to pages[pageCount],
		// the back face paired with front page 0.
		while (parent.Rendering)
		{
			yield return null;
		}
		if (IsFlipForward)
		{
			pages[pageCount].SetTexture(parent.PageTextures[2]);
		}
		else
		{
			pages[pageCount].SetTexture(parent.PageTextures[3]);
		}
		pages[pageCount].HardFade = 0f;
		float[] velocities = new float[pageCount];
		float[] dragFrictions = new float[pageCount];
		bool[] playSoundFlags = new bool[pageCount];
		float oppositeDirection = 1f * (float)direction;
		// All pages share a speed of -direction, and their start positions are staggered beyond ±1
		// so higher indexes start first; with pageCount 3 forward they start at 1.3, 1.2 and 1.1,
		// so page 2 reaches 1 after 0.1 s and page 0 after 0.3 s.
		for (int j = 0; j < pageCount; j++)
		{
			velocities[j] = 0f - oppositeDirection;
			dragFrictions[j] = (float)direction * (1f + (float)(pageCount - j) * 0.1f);
		}
		while (IsContinueFlip(dragFrictions))
		{
			for (int i = 0; i < pageCount; i++)
			{
				ZombiepediaPageGraphics frontPage = pages[i];
				// Front page i turns together with pages[i + pageCount]; InitRenderers filled that
				// upper half in reverse order.
				ZombiepediaPageGraphics backPage = pages[i + pageCount];
				// pull is 0 at or beyond ±1 and 1 at the centre, so speed is 1 unit per second off
				// the page and up to 16 at the centre; at position 0.5 forward, pull is 0.5 and
				// the page moves at -1 - 7.5 = -8.5 per second.
				float pull = 1f - Mathf.Clamp(Mathf.Abs(dragFrictions[i]), 0f, 1f);
				dragFrictions[i] += (velocities[i] - (float)direction * pull * 15f) * Time.deltaTime;
				// Positions beyond ±1 are shown at rest at ±1, which produces the start delay of
				// each page.
				float rotation = Mathf.Clamp(dragFrictions[i], -1f, 1f);
				if (IsFlipForward)
				{
					frontPage.SetRotateValue(rotation, ZombiepediaMenu.PageSideType.Right, true);
					backPage.SetRotateValue(rotation, ZombiepediaMenu.PageSideType.Right, true);
				}
				else
				{
					frontPage.SetRotateValue(rotation, ZombiepediaMenu.PageSideType.Left, true);
					backPage.SetRotateValue(rotation, ZombiepediaMenu.PageSideType.Left, true);
				}
				// Each page plays the flip sound once, the first time it passes 0.7 toward the far
				// side.
				if (!playSoundFlags[i] && IsInPlaySoundPosition(dragFrictions[i], dragFrictions))
				{
					playSoundFlags[i] = true;
					PlayZombiepediaPageFlipSound();
				}
			}
			yield return null;
		}
	}

	private bool IsInPlaySoundPosition(float pagePos, float[] pagePosition)
	{
		if (IsFlipForward)
		{
			return pagePos <= -0.7f;
		}
		return pagePos >= 0.7f;
	}

	private bool IsContinueFlip(float[] pagePosition)
	{
		// Only page 0 is checked: it starts furthest out and moves by the same rule as the others,
		// so it arrives last.
		if (IsFlipForward)
		{
			return pagePosition[0] > -1f;
		}
		return pagePosition[0] < 1f;
	}

	private void PlayZombiepediaPageFlipSound()
	{
		SoundManager.Instance.TryPlayOn(delegate(SoundsZombiepedia m)
		{
			m.PlayZombiepediaPageFlip(true);
		});
	}

	private IEnumerator InitBlankPage()
	{
		if (parent.PageToRender == null)
		{
			throw new InvalidOperationException("Zombiepedia fast flip effect can't get page to render - it's null");
		}
		// Four 194 by 256 targets: blank shaded left and right faces, and snapshots of the current
		// left and right pages (PageTextures 2 and 3).
		blankPageTextureLeft = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_blank_left", 194, 256);
		blankPageTextureRight = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_blank_right", 194, 256);
		originTextureLeft = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_origL", 194, 256);
		originTextureRight = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_origR", 194, 256);
		ZombiepediaCamera zombiepediaCamera = MapController.Instance.ZombiepediaCamera;
		ZombiepediaInitInfo zombiepediaInitInfo = new ZombiepediaInitInfo();
		zombiepediaInitInfo.ContentType = ZombiepediaPageContent.ContentType.Shaded;
		// The page renderer and camera are shared, so each render waits for the previous one to
		// finish before PageToRender is set up again; otherwise a target could capture the wrong
		// content.
		while (parent.Rendering)
		{
			yield return null;
		}
		zombiepediaInitInfo.PageSide = ZombiepediaMenu.PageSideType.Left;
		parent.PageToRender.Init(zombiepediaInitInfo);
		zombiepediaCamera.CallDelayedRender(blankPageTextureLeft);
		while (zombiepediaCamera.WaitRender)
		{
			yield return null;
		}
		zombiepediaInitInfo.PageSide = ZombiepediaMenu.PageSideType.Right;
		parent.PageToRender.Init(zombiepediaInitInfo);
		zombiepediaCamera.CallDelayedRender(blankPageTextureRight);
		while (zombiepediaCamera.WaitRender)
		{
			yield return null;
		}
		parent.PageToRender.Init(parent.PageTextures[2], ZombiepediaMenu.PageSideType.Left);
		zombiepediaCamera.CallDelayedRender(originTextureLeft);
		while (zombiepediaCamera.WaitRender)
		{
			yield return null;
		}
		parent.PageToRender.Init(parent.PageTextures[3], ZombiepediaMenu.PageSideType.Right);
		zombiepediaCamera.CallDelayedRender(originTextureRight);
		while (zombiepediaCamera.WaitRender)
		{
			yield return null;
		}
		// Drops the raw texture reference left over from the last snapshot.
		parent.PageToRender.DeleteTexture();
	}

	private void InitRenderers()
	{
		if (IsFlipForward)
		{
			// Forward flips turn pages right to left, so the cover sits on the left showing the
			// current left page, front faces start on the right and back faces on the left;
			// backward mirrors this.
			pageCover = MakeGraphics("RendererL_cover", ZombiepediaMenu.PageSideType.Left, ZombiepediaMenu.PagePositionType.Back);
			pageCover.SetTexture(originTextureLeft);
		}
		else
		{
			pageCover = MakeGraphics("RendererR_cover", ZombiepediaMenu.PageSideType.Right, ZombiepediaMenu.PagePositionType.Back);
			pageCover.SetTexture(originTextureRight);
		}
		pageCover.HardFade = 0f;
		// Indexes 0 to pageCount - 1 hold front faces and pageCount to 2 * pageCount - 1 hold back
		// faces; with pageCount 3, lastIndex is 5 and pages holds 6 graphics.
		int lastIndex = pageCount * 2 - 1;
		pages = new ZombiepediaPageGraphics[lastIndex + 1];
		ZombiepediaMenu.PageSideType frontSide = ZombiepediaMenu.PageSideType.None;
		ZombiepediaMenu.PageSideType invisibleSide = ZombiepediaMenu.PageSideType.None;
		if (IsFlipForward)
		{
			frontSide = ZombiepediaMenu.PageSideType.Right;
			invisibleSide = ZombiepediaMenu.PageSideType.Left;
		}
		else
		{
			frontSide = ZombiepediaMenu.PageSideType.Left;
			invisibleSide = ZombiepediaMenu.PageSideType.Right;
		}
		for (int i = 0; i < pageCount; i++)
		{
			pages[i] = MakeGraphics("RendererFront_" + i, frontSide, ZombiepediaMenu.PagePositionType.Front);
			pages[lastIndex - i] = MakeGraphics("RendererInvisible_" + i, invisibleSide, ZombiepediaMenu.PagePositionType.Invisible);
		}
		if (IsFlipForward)
		{
			// The top front page, created last among the fronts and so drawn above them, shows the
			// real current page; the other pages keep their blank textures.
			pages[pageCount - 1].SetTexture(originTextureRight);
			pages[pageCount - 1].HardFade = 0f;
		}
		else
		{
			pages[pageCount - 1].SetTexture(originTextureLeft);
			pages[pageCount - 1].HardFade = 0f;
		}
	}

	private ZombiepediaPageGraphics MakeGraphics(string name, ZombiepediaMenu.PageSideType side, ZombiepediaMenu.PagePositionType position)
	{
		// Any side other than Left, including None, gets the right blank texture.
		RenderTexture texture = ((side != ZombiepediaMenu.PageSideType.Left) ? blankPageTextureRight : blankPageTextureLeft);
		// Each graphic is a child of this object, so destroying this object in Dispose removes
		// them as well.
		RectTransform rectTransform = UnityEngine.Object.Instantiate(CommonUIPrefabs.Instance.Empty, base.transform, false);
		rectTransform.name = name;
		rectTransform.gameObject.AddComponent<CanvasRenderer>();
		ZombiepediaPageGraphics zombiepediaPageGraphics = rectTransform.gameObject.AddComponent<ZombiepediaPageGraphics>();
		rectTransform.gameObject.SetActive(true);
		zombiepediaPageGraphics.Init(parent, side, position);
		// Blank pages use 0.02; the cover, the top front page and the destination back face are
		// set to 0 afterwards.
		zombiepediaPageGraphics.HardFade = 0.02f;
		zombiepediaPageGraphics.SetTexture(texture);
		return zombiepediaPageGraphics;
	}

	public void Dispose()
	{
		// Textures are detached from every graphic before the render textures are discarded and
		// the fields cleared.
		if (pageCover != null)
		{
			pageCover.SetTexture(null);
		}
		if (pages != null)
		{
			for (int i = 0; i < pages.Length; i++)
			{
				pages[i].SetTexture(null);
			}
		}
		blankPageTextureLeft.DiscardContents();
		blankPageTextureLeft = null;
		blankPageTextureRight.DiscardContents();
		blankPageTextureRight = null;
		originTextureLeft.DiscardContents();
		originTextureLeft = null;
		originTextureRight.DiscardContents();
		originTextureRight = null;
		// The callback runs before destruction; Unity delays Destroy until later in the frame, so
		// ProcessFlip still clears processFlip after this returns.
		onDestroyAction();
		UnityEngine.Object.Destroy(base.gameObject);
		Game.Instance.UnloadUnusedAssetsInNextFrame();
	}
}
