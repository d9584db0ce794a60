/*
 * Runs an interactive book UI that shows creature pages from ZombiepediaManager and lets the user
 * turn them by dragging, with the arrow buttons or with bookmarks. Six render textures hold
 * pre-drawn pages. A coroutine fills one shared page object with each page's data and draws it
 * into a texture through the map's Zombiepedia camera, and six ZombiepediaPageGraphics renderers
 * display the textures. Each frame Update samples horizontal mouse motion; while a page is grabbed
 * it moves one shared value, pageNormRotatingValue, between -1 (left) and 1 (right), partly by the
 * drag and partly by automatic flipping. When a released page reaches the opposite side the
 * manager changes page and only the two changed textures are redrawn, while button and bookmark
 * jumps go to a ZombiepediaFastPagesFlip instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
#pragma warning disable 0067

public class ZombiepediaMenu : WindowMenu
{
    /// <summary>
    /// Slot count for both the page renderers and the render textures, which share indices: 0/1 are
    /// back left/right, 2/3 front left/right and 4/5 invisible left/right, as set in InitMenu.
    /// </summary>
    private const int PagesCount = 6;
    /// <summary>
    /// Auto-flip threshold on the rotation scale; a page grabbed at -1 or 1 stays under hand
    /// control only until it moves 0.25 in from its side.
    /// </summary>
    private const float AutoFlipPos = 0.75f;
    /// <summary>
    /// Maximum number of mouse samples kept; Update drops the oldest once this many are queued.
    /// </summary>
    private const int SamplesCount = 10;
    /// <summary>
    /// Weight of the oldest sample; each newer sample gets SamplesWeightStep more.
    /// </summary>
    private const float SamplesMinWeight = 0.1f;
    private const float SamplesMaxWeight = 1f;
    private const float SamplesWeightStep = 0.1f;
    /// <summary>
    /// Set by InitMenu so renderers and textures are built once, and checked by DisposeResources so
    /// it releases nothing that was never created.
    /// </summary>
    private bool menuInited;

    [SerializeField] private RectTransform pageHolder;

    [SerializeField] private PointerEvents pointerEventsLeft;
    [SerializeField] private Button leftButton;

    [SerializeField] private PointerEvents pointerEventsRight;
    [SerializeField] private Button rightButton;

    [SerializeField] private ZombiepediaScriptable scriptable;

    [SerializeField] private RectTransform scraperPosition;

    [SerializeField] private Button bookmarkNewPage;

    [SerializeField] private RedNotification notificationPrefab;

    [SerializeField] private ZombiepediaFastPagesFlip fastFlipPrefab;

    [SerializeField] private PressableButton bookmarkFirstPage;
    [SerializeField] private TextV2 bookmarkFirstPageLabel;
    [SerializeField] private RectTransform firstPageShadow;
    /// <summary>
    /// True between a pointer-down on either page area and the next pointer-up; decides whether the
    /// drag or the settle motion moves the page.
    /// </summary>
    private bool nowPointerDown;
    /// <summary>
    /// Set once a held page has crossed to the opposite side, which turns the auto-flip back toward
    /// the side it came from.
    /// </summary>
    private bool inverseAutoFlip;
    /// <summary>
    /// Lets the flip sound play once per auto-flip; cleared while the user drags and whenever the
    /// page crosses a border.
    /// </summary>
    private bool wasPageRotationSound;
    /// <summary>
    /// Horizontal mouse movement for this frame, divided by the HUD zoom.
    /// </summary>
    private float mouseDeltaPx;

    private RenderTexture[] pagesTextures;
    private ZombiepediaPageGraphics[] pageRenderers;

    /// <summary>
    /// Rotation of the grabbed page: -1 is flat on the left, 1 flat on the right, 0 upright; its
    /// sign decides PageOnLeftSide and PageOnRightSide.
    /// </summary>
    private float pageNormRotatingValue;

    /// <summary>
    /// Recent frames as (absolute pixel delta, frame seconds), oldest first.
    /// </summary>
    private Queue<KeyValuePair<float, float>> samples = new Queue<KeyValuePair<float, float>>();
    /// <summary>
    /// Auto-flip speed in pixels per second, refreshed only while the user drags.
    /// </summary>
    private float lastAvarageSpeedPxPerSec;

    /// <summary>
    /// Page data in renderer order after ResortPages, so entry i is the content for
    /// pageRenderers[i].
    /// </summary>
    private ZombiepediaInitInfo[] creaturesPages;
    /// <summary>
    /// One shared page object that is refilled for each texture, so renders must run one after
    /// another.
    /// </summary>
    private ZombiepediaPage pageToRender;
    private ZombiepediaScrapersHolder scrapersHolder;

    private ZombiepediaFastPagesFlip fastFlip;

    public ZombiepediaAnimation AnimationFlipLeft { get; private set; }
    public ZombiepediaAnimation AnimationFlipRight { get; private set; }
    public ZombiepediaAnimation AnimationFlipOutLeft { get; private set; }
    public ZombiepediaAnimation AnimationFlipOutRight { get; private set; }

    public ZombiepediaPage PageToRender
    {
        get { return pageToRender; }
    }

    public RenderTexture[] PageTextures
    {
        get { return pagesTextures; }
    }


    /// <summary>
    /// True while the RenderPages coroutine runs; page motion is frozen meanwhile.
    /// </summary>
    public bool Rendering
    {
        get { return renderProcess != null; }
    }

    private bool PageOnLeftSide
    {
        get { return pageNormRotatingValue < 0f; }
    }

    private bool PageOnRightSide
    {
        get { return pageNormRotatingValue > 0f; }
    }

    private ZombiepediaPageGraphics FrontLeftPage
    {
        get { return pageRenderers[2]; }
    }

    private ZombiepediaPageGraphics FrontRightPage
    {
        get { return pageRenderers[3]; }
    }

    private Vector3 mousePosition;
    private RedNotification notificationNewUnits;

    /// <summary>
    /// Wires all input once per object; press, release and pointer-exit of the first-page bookmark
    /// only toggle its shadow, while its click jumps to page 0.
    /// </summary>
    protected override void Awake()
    {       
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

        pointerEventsLeft.PointerUp.AddListener(OnPointerUp);
        pointerEventsRight.PointerUp.AddListener(OnPointerUp);
        pointerEventsLeft.PointerDown.AddListener(OnPointerDownLeft);
        pointerEventsRight.PointerDown.AddListener(OnPointerDownRight);

        leftButton.onClick.AddListener(OnLeftButtonPressed);
        rightButton.onClick.AddListener(OnRightButtonPressed);

        bookmarkNewPage.onClick.AddListener(OnBookmarkNewPageClick);
        bookmarkFirstPage.onClick.AddListener(OnBookmarkFirstPageClick);
        bookmarkFirstPage.Pressed += OnBookmarkFirstPagePressed;
        bookmarkFirstPage.Released += OnBookmarkFirstPageReleased;
        bookmarkFirstPage.PointerExited += OnBookmarkFristPagePointerExited;
    }

    /// <summary>
    /// InitMenu must come first because the renderers and textures are created there. The manager
    /// moves to a new unit and marks pages visited before the first render, so the drawn spread
    /// matches the current position.
    /// </summary>
    private void OnEnable()
    {
        InitMenu();
        ZombiepediaManager.Instance.NavigateToNewUnit();
        ZombiepediaManager.Instance.MarkCurrentPagesAsVisited();

        ZombiepediaManager.Instance.NotVisitedUnitsChanged += CheckNewUnitsBookmark;
        CheckNewUnitsBookmark();
        StartRender();

        UpdateNavigateButtons();
    }

    private void OnDisable()
    {
        // Stopping the coroutine skips its last line, so renderProcess is cleared here; otherwise
        // StartRender would see a render as running and never start one after re-enabling.
        if (renderProcess != null)
        {
            StopCoroutine(renderProcess);
            renderProcess = null;
        }

        // Releases the high frame rate requested by ResetValuesForNewFlip, keyed by this type's
        // name.
        PopFps();

        ZombiepediaManager.Instance.NotVisitedUnitsChanged -= CheckNewUnitsBookmark;
    }

    protected override void OnDestroy()
    {
        PopFps();
        DisposeResources();
        // The null check skips unloading the sound bundle when no SoundManager instance exists.
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsZombiepedia);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Arrow buttons step one spread of two pages through FastFlip, which itself ignores the press
    /// during a drag or another fast flip.
    /// </summary>
    private void OnLeftButtonPressed()
    {
        if (!ZombiepediaManager.Instance.FirstPageReached())
        {
            FastFlip(ZombiepediaManager.Instance.LastPage - 2);
        }
    }

    private void OnRightButtonPressed()
    {
        if (!ZombiepediaManager.Instance.LastPageReached())
        {
            FastFlip(ZombiepediaManager.Instance.LastPage + 2);
        }
    }

    /// <summary>
    /// Hides each arrow once the manager reports the matching end of the book.
    /// </summary>
    private void UpdateNavigateButtons()
    {
        leftButton.gameObject.SetActive(!ZombiepediaManager.Instance.FirstPageReached());
        rightButton.gameObject.SetActive(!ZombiepediaManager.Instance.LastPageReached());
    }

    /// <summary>
    /// Maps the manager's six pages into renderer slots: slot i takes logicOrder[oredering[i]], so
    /// slots 0, 2, 3 and 4 keep their entry while slot 1 takes entry 5 and slot 5 takes entry 1.
    /// Needs at least six entries.
    /// </summary>
    private ZombiepediaInitInfo[] ResortPages(ZombiepediaInitInfo[] logicOrder)
    {
        var resortedTextures = new ZombiepediaInitInfo[PagesCount];
        var oredering = new[] { 0, 5, 2, 3, 4, 1 };
        for (int i = 0; i < resortedTextures.Length; i++)
        {
            resortedTextures[i] = logicOrder[oredering[i]];
        }

        return resortedTextures;
    }

    /// <summary>
    /// After a turn, swaps textures so renderers keep pages that are already drawn, and returns the
    /// slots that still need drawing. For Left, textures T0..T5 end as T4,T3,T0,T5,T2,T1 and only
    /// slots 0 and 5 are redrawn; for Right they end as T2,T5,T4,T1,T0,T3 and only slots 1 and 4
    /// are redrawn. With no turn all six are drawn, front pages first.
    /// </summary>
    private int[] ResortTexturesForPageFlip(PageSideType turnedPage)
    {
        switch (turnedPage)
        {
            case PageSideType.Left:
                ExchangeRenderTextureByIndex(2, 4);
                ExchangeRenderTextureByIndex(3, 1);
                ExchangeRenderTextureByIndex(5, 3);
                ExchangeRenderTextureByIndex(0, 2);
                return new[]
                {
                    0,
                    5
                };

            case PageSideType.Right:
                ExchangeRenderTextureByIndex(2, 0);
                ExchangeRenderTextureByIndex(3, 5);
                ExchangeRenderTextureByIndex(4, 2);
                ExchangeRenderTextureByIndex(1, 3);
                return new[]
                {
                    1,
                    4
                };

            default:
                return new[]
                {
                    2,
                    3,
                    0,
                    1,
                    4,
                    5
                };
        }
    }

    private void ExchangeRenderTextureByIndex(int i1, int i2)
    {
        var t = pagesTextures[i1];
        pagesTextures[i1] = pagesTextures[i2];
        pagesTextures[i2] = t;
    }

    /// <summary>
    /// A request made while a render is running is dropped, not queued.
    /// </summary>
    private void StartRender(PageSideType turnedPage = PageSideType.None)
    {
        if (renderProcess != null)
        {
            return;
        }

        renderProcess = RenderPages(turnedPage);
        StartCoroutine(renderProcess);
    }

    /// <summary>
    /// Running render coroutine, or null; RenderPages sets it back to null when done.
    /// </summary>
    private IEnumerator renderProcess;
    /// <summary>
    /// Which page the pointer holds; None when idle, and reset at every render start.
    /// </summary>
    private PageSideType grabbedPage = PageSideType.None;

    private IEnumerator RenderPages(PageSideType turnedPage)
    {
        var cameraTest = MapController.Instance.ZombiepediaCamera;

        creaturesPages = ZombiepediaManager.Instance.CreaturesAtPages();

        creaturesPages = ResortPages(creaturesPages);

        // A render ends any grab, so a finished page turn leaves the book idle.
        grabbedPage = PageSideType.None;
        var changedPage = ResortTexturesForPageFlip(turnedPage);

        // Slots that are not redrawn only need their swapped texture reattached; without a turn
        // every slot is in changedPage and this loop is skipped.
        if (turnedPage != PageSideType.None)
        {
            for (var i = 0; i < PagesCount; i++)
            {
                if (changedPage.Contains(i))
                {
                    continue;
                }

                var renderer = pageRenderers[i];
                var pageTexture = pagesTextures[i];

                renderer.SetTexture(pageTexture);

                renderer.SetRotateValue(pageNormRotatingValue, grabbedPage, false);
            }
        }

        for (var wIdx = 0; wIdx < changedPage.Length; wIdx++)
        {
            var rendererIdx = changedPage[wIdx];

            var renderer = pageRenderers[rendererIdx];
            var pageTexture = pagesTextures[rendererIdx];

            var page = creaturesPages[rendererIdx];
            // The side comes from the renderer so the page layout matches where it is shown.
            page.PageSide = renderer.PageSide;
            pageToRender.Init(page);

            // Waits for any earlier camera render, requests one into this texture, then waits for
            // it to finish before showing it, so pageToRender is never refilled while the camera
            // still draws it.
            while (cameraTest.WaitRender)
            {
                yield return null;
            }

            cameraTest.CallDelayedRender(pageTexture);

            while (cameraTest.WaitRender)
            {
                yield return null;
            }

            renderer.SetTexture(pageTexture);

            renderer.SetRotateValue(pageNormRotatingValue, grabbedPage, false);
        }

        renderProcess = null;
    }

    /// <summary>
    /// Creates the shared page under the camera's content holder, six page-sized textures, six
    /// empty UI objects each carrying a ZombiepediaPageGraphics, four flip animations and the
    /// scrapers, once per menu object.
    /// </summary>
    private void InitMenu()
    {
        if (menuInited)
        {
            return;
        }

        menuInited = true;
        pageToRender = Instantiate(scriptable.Page);
        pageToRender.transform.SetParent(MapController.Instance.ZombiepediaCamera.ContentHolder.transform, false);

        pagesTextures = new RenderTexture[PagesCount];
        pageRenderers = new ZombiepediaPageGraphics[PagesCount];

        for (int i = 0; i < PagesCount; i++)
        {
            pagesTextures[i] = ZombiepediaScriptable.MakeTexture("Zombiepedia_rt_" + i, ZombiepediaPageGraphics.PageWidth, ZombiepediaPageGraphics.PageHeight);

            var pageHoldGo = Instantiate(CommonUIPrefabs.Instance.Empty, pageHolder, false);
            pageHoldGo.gameObject.name = "Renderer_" + i;

            pageHoldGo.gameObject.AddComponent<CanvasRenderer>();
            pageRenderers[i] = pageHoldGo.gameObject.AddComponent<ZombiepediaPageGraphics>();
            pageHoldGo.gameObject.SetActive(true);
        }

        AnimationFlipLeft = MakeAnimation(true, false);
        AnimationFlipRight = MakeAnimation(false, false);
        AnimationFlipOutLeft = MakeAnimation(true, true);
        AnimationFlipOutRight = MakeAnimation(false, true);

        // Slot roles set here must match FrontLeftPage and FrontRightPage (2 and 3) and the swap
        // tables in ResortTexturesForPageFlip.
        pageRenderers[0].Init(this, PageSideType.Left, PagePositionType.Back);
        pageRenderers[1].Init(this, PageSideType.Right, PagePositionType.Back);
        pageRenderers[2].Init(this, PageSideType.Left, PagePositionType.Front);
        pageRenderers[3].Init(this, PageSideType.Right, PagePositionType.Front);
        pageRenderers[4].Init(this, PageSideType.Left, PagePositionType.Invisible);
        pageRenderers[5].Init(this, PageSideType.Right, PagePositionType.Invisible);

        scrapersHolder = Instantiate(scriptable.ScrapersHolder);
        scrapersHolder.transform.SetParent(scraperPosition, false);
        scrapersHolder.Spawn();
        bookmarkFirstPageLabel.text = LocalizationManager.Instance.Get("zombiepedia.gui.bookmarkFirstPage");
    }

    /// <summary>
    /// Builds a flip or flip-out animation sized to one page and parented to the menu; flip is true
    /// for the left-side variants.
    /// </summary>
    private ZombiepediaAnimation MakeAnimation(bool flip, bool outAnimation)
    {
        var anim = outAnimation ? scriptable.AnimationFlipOut : scriptable.AnimationFlip;
        var animFlip = Instantiate(anim);
        animFlip.transform.SetParent(transform, false);
        animFlip.Init(ZombiepediaPageGraphics.PageWidth, ZombiepediaPageGraphics.PageHeight, flip);
        return animFlip;
    }

    /// <summary>
    /// Undoes what InitMenu built for the page object and textures, and does nothing if the menu
    /// was never enabled.
    /// </summary>
    private void DisposeResources()
    {
        if (!menuInited)
        {
            return;
        }

        Destroy(pageToRender.gameObject);
        pageToRender = null;

        if (MapController.Instance != null)
        {
            MapController.Instance.ZombiepediaCamera.Clean();
        }

        for (int i = 0; i < PagesCount; i++)
        {
            // Each renderer drops its texture before that texture is released and destroyed.
            pageRenderers[i].SetTexture(null);
            pagesTextures[i].DiscardContents();
            pagesTextures[i].Release();
            Destroy(pagesTextures[i]);
            pagesTextures[i] = null;
        }

        UnitParamPanel.DisposeRepaintedSprites();
    }

    /// <summary>
    /// Weights each sample's pixels and seconds by 0.1 + 0.1*i so newer samples count more, then
    /// divides summed pixels by summed seconds. Example: (10 px, 0.02 s) then (20 px, 0.02 s) give
    /// 0.1*10 + 0.2*20 = 5 px over 0.002 + 0.004 = 0.006 s, about 833 px/s.
    /// </summary>
    private float GetAverageMouseSpeedPxPerSec()
    {
        if (samples.Count < 1)
        {
            return 0f;
        }

        float pxSum = 0f;
        float timeSum = 0f;

        for (int i = 0; i < samples.Count; i++)
        {
            var sample = samples.ElementAt(i);
            float px = sample.Key;
            float time = sample.Value;

            float weight = SamplesMinWeight + SamplesWeightStep * i;

            float pxWeighted = px * weight;
            float timeWeighted = time * weight;

            pxSum += pxWeighted;
            timeSum += timeWeighted;
        }

        float avg = pxSum / timeSum;
        return avg;
    }

    /// <summary>
    /// Converts pixels to the rotation scale, where one page width equals 1.
    /// </summary>
    private float FromPxToNorm(float pixels)
    {
        return pixels / (float) ZombiepediaPageGraphics.PageWidth;
    }

    /// <summary>
    /// Samples mouse motion every frame even when idle, so the speed average is ready when a drag
    /// begins; all page motion is skipped unless a page is held and no fast flip or render is
    /// running.
    /// </summary>
    private void Update()
    {
        mouseDeltaPx = (Input.mousePosition.x - mousePosition.x) / ScreenUtils.GetZoomForHUD();
        mousePosition = Input.mousePosition;
        if (samples.Count >= SamplesCount)
        {
            samples.Dequeue();
        }

        samples.Enqueue(new KeyValuePair<float, float>(Mathf.Abs(mouseDeltaPx), Time.deltaTime));

        if (grabbedPage == PageSideType.None)
        {
            return;
        }

        if (fastFlip != null)
        {
            return;
        }

        if (Rendering)
        {
            return;
        }

        CalculatePagePosition();

        // CalculatePagePosition keeps the value inside [-1, 1], so reaching a side gives exactly
        // -1 or 1.
        bool crossedLeft = pageNormRotatingValue <= -1f;
        bool crossedRight = pageNormRotatingValue >= 1f;

        if (grabbedPage != PageSideType.None)
        {
            if (crossedLeft || crossedRight)
            {
                // While the page is held, crossing the far side turns inverseAutoFlip on so the
                // page heads back, and reaching the origin side turns it off again; the page stays
                // grabbed either way.
                if (nowPointerDown)
                {
                    //inside page
                    if (inverseAutoFlip)
                    {
                        //Left page grabbed, flipping back to left. 
                        //Waiting to cross left border
                        if (grabbedPage == PageSideType.Left)
                        {
                            if (crossedLeft)
                            {
                                inverseAutoFlip = false;
                                wasPageRotationSound = false;
                            }
                        }
                        //Right page grabbed, flipping back to right
                        //Waiting to cross right border
                        if (grabbedPage == PageSideType.Right)
                        {
                            if (crossedRight)
                            {
                                inverseAutoFlip = false;
                                wasPageRotationSound = false;
                            }
                        }
                    }
                    else
                    {
                        //Left page grabbed, flipping to right
                        //Waiting to cross right border
                        if (grabbedPage == PageSideType.Left)
                        {
                            if (crossedRight)
                            {
                                //cross border
                                inverseAutoFlip = true;
                                wasPageRotationSound = false;
                            }
                        }
                        //Right page grabbed, flipping to left
                        //Waiting to cross left border
                        if (grabbedPage == PageSideType.Right)
                        {
                            if (crossedLeft)
                            {
                                inverseAutoFlip = true;
                                wasPageRotationSound = false;
                            }
                        }
                    }
                }
                else
                {
                    //outside page   

                    PopFps();
                    // Once released, a right page that reached the left turns forward and a left
                    // page that reached the right turns back; the render started by
                    // ProcessChangePage clears grabbedPage.
                    if (grabbedPage == PageSideType.Right)
                    {
                        if (crossedLeft)
                        {
                            ProcessChangePage(true);
                            return;
                        }
                    }
                    if (grabbedPage == PageSideType.Left)
                    {
                        if (crossedRight)
                        {
                            ProcessChangePage(false);
                            return;
                        }
                    }

                    // A page released back on its own side simply ends the grab.
                    grabbedPage = PageSideType.None;
                }
            }
        }

        foreach (var pageRenderer in pageRenderers)
        {
            pageRenderer.SetRotateValue(pageNormRotatingValue, grabbedPage, true);
        }
    }

    /// <summary>
    /// Advances the page by this frame's automatic speed, adds the drag only when auto-flip has not
    /// taken over, and clamps the result. The drag is capped at 300 px per frame before conversion.
    /// </summary>
    private void CalculatePagePosition()
    {
        if (Rendering)
        {
            return;
        }

        float nonUserNormOffsetPerSec;
        bool playerLostControl;
        CalculateNormNonUserOffset(out nonUserNormOffsetPerSec, out playerLostControl);
        pageNormRotatingValue += nonUserNormOffsetPerSec * Time.deltaTime;

        if (grabbedPage != PageSideType.None && nowPointerDown)
        {
            if (!playerLostControl)
            {
                wasPageRotationSound = false;

                var mouseDeltaPxClamped = Mathf.Clamp(mouseDeltaPx, -300, 300);
                pageNormRotatingValue += FromPxToNorm(mouseDeltaPxClamped);

                // Example: a weighted 300 px/s doubles to 600 and is raised to 800; 6000 px/s
                // doubles to 12000 and is cut to 10000.
                lastAvarageSpeedPxPerSec = Mathf.Clamp(GetAverageMouseSpeedPxPerSec() * 2f, 800f, 10000f);

                // At the first page a left grab can only lift the page slightly, within [-1,
                // -0.95], while the front page plays its outside-page animation; returning here
                // skips the general clamp. The right side mirrors this at the last page.
                if (grabbedPage == PageSideType.Left)
                {
                    if (ZombiepediaManager.Instance.FirstPageReached())
                    {
                        FrontLeftPage.OutsidePageAnimationMode = true;
                        pageNormRotatingValue = Mathf.Clamp(pageNormRotatingValue, -1f, -0.95f);
                        return;
                    }
                }
                if (grabbedPage == PageSideType.Right)
                {
                    if (ZombiepediaManager.Instance.LastPageReached())
                    {
                        FrontRightPage.OutsidePageAnimationMode = true;
                        pageNormRotatingValue = Mathf.Clamp(pageNormRotatingValue, 0.95f, 1f);
                        return;
                    }
                }
            }
        }

        pageNormRotatingValue = Mathf.Clamp(pageNormRotatingValue, -1f, 1f);
    }

    private float GetAutoFlipSlowDownMultiplier()
    {
        var flipMul = 1f - Mathf.Abs(pageNormRotatingValue);
        if (flipMul < 1f)
        {
            flipMul = 1f;
        }

        return flipMul;
    }

    /// <summary>
    /// Turns the page toward rotateToSide at lastAvarageSpeedPxPerSec converted to page widths per
    /// second, plays the flip sound once and takes control from the user. Only Left and Right are
    /// accepted.
    /// </summary>
    private void AutoFlip(PageSideType rotateToSide, out float nonUserNormOffsetPerSec, out bool playerLostControl)
    {
        if (!wasPageRotationSound)
        {
            wasPageRotationSound = true;
            PlayZombiepediaPageFlipSound();
        }

        playerLostControl = true;

        switch (rotateToSide)
        {
            case PageSideType.Left:
                nonUserNormOffsetPerSec = -FromPxToNorm(lastAvarageSpeedPxPerSec);

                if (PageOnLeftSide)
                {
                    nonUserNormOffsetPerSec *= GetAutoFlipSlowDownMultiplier();
                }
                break;

            case PageSideType.Right:
                nonUserNormOffsetPerSec = FromPxToNorm(lastAvarageSpeedPxPerSec);

                if (PageOnRightSide)
                {
                    nonUserNormOffsetPerSec *= GetAutoFlipSlowDownMultiplier();
                }
                break;

            default:
                throw new Exception("Invalid type for auto flip: " + rotateToSide);
        }
    }

    /// <summary>
    /// Picks this frame's automatic speed. For a left grab: at or below -0.75 the user drags, above
    /// it the page auto-flips right, and after crossing right any value below 0.75 auto-flips back
    /// left. If no auto-flip applies and the pointer is down the speed is zero; otherwise the page
    /// settles.
    /// </summary>
    private void CalculateNormNonUserOffset(out float nonUserNormOffsetPerSec, out bool playerLostControl)
    {
        if (grabbedPage == PageSideType.Left)
        {
            //Left page grabbed, flipping to right
            //Waiting to cross right border
            if (!inverseAutoFlip)
            {
                if (pageNormRotatingValue > -AutoFlipPos)
                {
                    AutoFlip(PageSideType.Right, out nonUserNormOffsetPerSec, out playerLostControl);
                    return;
                }
            }
            //Left page grabbed, flipping back to left. 
            //Waiting to cross left border
            else
            {
                if (pageNormRotatingValue < AutoFlipPos)
                {
                    AutoFlip(PageSideType.Left, out nonUserNormOffsetPerSec, out playerLostControl);
                    return;
                }
            }
        }
        else if (grabbedPage == PageSideType.Right)
        {
            //Right page grabbed, flipping to left
            //Waiting to cross left border
            if (!inverseAutoFlip)
            {
                if (pageNormRotatingValue < AutoFlipPos)
                {
                    AutoFlip(PageSideType.Left, out nonUserNormOffsetPerSec, out playerLostControl);
                    return;
                }
            }
            //Right page grabbed, flipping back to right
            //Waiting to cross right border
            else
            {
                if (pageNormRotatingValue > -AutoFlipPos)
                {
                    AutoFlip(PageSideType.Right, out nonUserNormOffsetPerSec, out playerLostControl);
                    return;
                }
            }
        }

        playerLostControl = false;

        if (nowPointerDown)
        {
            nonUserNormOffsetPerSec = 0f;
            return;
        }

        // Settle speed is 3*(1-|v|)+0.5 per second toward the nearer side, fastest mid-turn: v =
        // -0.5 gives 2.0 toward -1. At exactly 0 the page falls to the right.
        var flipMul = 1f - Mathf.Abs(pageNormRotatingValue);
        var nonUserOffsetPerSec = 3 * flipMul + 0.5f;

        if (PageOnLeftSide)
        {
            nonUserNormOffsetPerSec = -nonUserOffsetPerSec;
        }
        else
        {
            nonUserNormOffsetPerSec = nonUserOffsetPerSec;
        }
    }

    /// <summary>
    /// Jumps straight to a page and redraws all six slots, with outside-page animation cleared
    /// first.
    /// </summary>
    public void FlipToPage(int destinationPageId)
    {
        for (int i = 0; i < pageRenderers.Length; i++)
        {
            pageRenderers[i].OutsidePageAnimationMode = false;
        }

        ZombiepediaManager.Instance.NavigateToPage(destinationPageId);
        StartRender();
        UpdateNavigateButtons();
    }

    /// <summary>
    /// Passing grabbedPage as the turned side lets RenderPages redraw only two slots.
    /// </summary>
    private void ProcessChangePage(bool forward)
    {
        for (int i = 0; i < pageRenderers.Length; i++)
        {
            pageRenderers[i].OutsidePageAnimationMode = false;
        }

        ZombiepediaManager.Instance.ChangePage(forward);
        StartRender(grabbedPage);
        UpdateNavigateButtons();
    }

    private void PlayZombiepediaPageFlipSound()
    {
        SoundManager.Instance.TryPlayOn<SoundsZombiepedia>(m => m.PlayZombiepediaPageFlip(false));
    }

    /// <summary>
    /// Ends the hold and clears the mouse samples; Update then finishes the turn or lets the page
    /// settle.
    /// </summary>
    private void OnPointerUp(PointerEventData args)
    {
        nowPointerDown = false;
        samples.Clear();
    }

    /// <summary>
    /// Requests a high frame rate for the drag and resets per-drag state; storing the current mouse
    /// position makes the first delta start from here.
    /// </summary>
    private void ResetValuesForNewFlip()
    {
        PushFps();
        nowPointerDown = true;
        mouseDeltaPx = 0f;

        mousePosition = Input.mousePosition;

        inverseAutoFlip = false;
        lastAvarageSpeedPxPerSec = 0;
        wasPageRotationSound = false;
    }

    /// <summary>
    /// Ignored during a fast flip or an unfinished grab. The page starts flat on the left and is
    /// positioned at once, which applies the outside-page limit at the first page, where the
    /// outside sound then plays.
    /// </summary>
    private void OnPointerDownLeft(PointerEventData args)
    {
        if (fastFlip != null)
        {
            return;
        }

        if (grabbedPage != PageSideType.None)
        {
            return;
        }

        ResetValuesForNewFlip();

        pageNormRotatingValue = -1f;
        grabbedPage = PageSideType.Left;

        CalculatePagePosition();
        if (ZombiepediaManager.Instance.FirstPageReached())
        {
            SoundManager.Instance.TryPlayOn<SoundsZombiepedia>(m => m.PlayZombiepediaOutsidePage());
        }
    }

    /// <summary>
    /// Mirror of OnPointerDownLeft for the right page and the last page.
    /// </summary>
    private void OnPointerDownRight(PointerEventData args)
    {
        if (fastFlip != null)
        {
            return;
        }

        if (grabbedPage != PageSideType.None)
        {
            return;
        }

        ResetValuesForNewFlip();

        pageNormRotatingValue = 1f;
        grabbedPage = PageSideType.Right;
        CalculatePagePosition();
        if (ZombiepediaManager.Instance.LastPageReached())
        {
            SoundManager.Instance.TryPlayOn<SoundsZombiepedia>(m => m.PlayZombiepediaOutsidePage());
        }
    }

    /// <summary>
    /// The first time there are unvisited units, this creates a red badge on the new-units
    /// bookmark, and it shows their count. When none remain an existing badge is only hidden and
    /// the bookmark stays visible; the bookmark is hidden only if no badge was ever made.
    /// </summary>
    private void CheckNewUnitsBookmark()
    {
        var haveNewUnits = ZombiepediaManager.Instance.HaveNotVisitedUnits;
        if (haveNewUnits)
        {
            if (notificationNewUnits == null)
            {
                bookmarkNewPage.gameObject.SetActive(true);
                notificationNewUnits = Instantiate(notificationPrefab);
                notificationNewUnits.Attach(bookmarkNewPage.gameObject, 5, 5);
            }
            notificationNewUnits.gameObject.SetActive(true);
            notificationNewUnits.Text = ZombiepediaManager.Instance.NotVisitedUnits.Count.ToString();
            return;
        }
        if (notificationNewUnits != null)
        {
            notificationNewUnits.gameObject.SetActive(false);
            return;
        }
        bookmarkNewPage.gameObject.SetActive(false);
    }

    private void OnBookmarkNewPageClick()
    {
        FastFlip(ZombiepediaManager.Instance.GetNewUnitPage());
    }

    private void OnBookmarkFirstPageClick()
    {
        FastFlip(0);
    }

    private void OnBookmarkFirstPagePressed()
    {
        firstPageShadow.gameObject.SetActive(true);
    }

    private void OnBookmarkFirstPageReleased()
    {
        firstPageShadow.gameObject.SetActive(false);
    }

    private void OnBookmarkFristPagePointerExited()
    {
        firstPageShadow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts an animated jump to newPage, ignored during a drag, another fast flip, a negative
    /// page or the current page. The step is half the page difference, truncated toward zero and
    /// capped at 5 each way: 4 to 15 gives 11/2 = 5, and 7 to 0 gives -7/2 = -3. The callback
    /// clears fastFlip so input is accepted again.
    /// </summary>
    private void FastFlip(int newPage)
    {
        if (fastFlip != null || grabbedPage != PageSideType.None)
        {
            return;
        }

        var currentPage = ZombiepediaManager.Instance.LastPage;
        if (newPage < 0 || newPage == currentPage)
        {
            return;
        }

        var step = (newPage - currentPage)/2;
        step = Mathf.Clamp(step, -5, 5);

        fastFlip = Instantiate(fastFlipPrefab);
        fastFlip.transform.SetParent(pageHolder, false);
        fastFlip.Init(this, () => { fastFlip = null; }, Mathf.Abs(step), (int) Mathf.Sign(step), newPage);
    }

    /// <summary>
    /// Push and pop both use the type name as key so this menu's requests pair up.
    /// </summary>
    private void PushFps()
    {
        FpsManager.Instance.PushHighFps(GetType().Name);
    }

    private void PopFps()
    {
        FpsManager.Instance.PopFps(GetType().Name);
    }

    /// <summary>
    /// Which page is held or was turned; None means idle or, for a render, a full redraw.
    /// </summary>
    public enum PageSideType
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3
    }

    /// <summary>
    /// Role of a renderer slot in the stack assigned in InitMenu.
    /// </summary>
    public enum PagePositionType
    {
        None = 0,
        Front = 1,
        Back = 2,
        Invisible = 3
    }
}
