/*
 * A popup menu that lists collectable items as pooled panels under an arrow-shaped frame and
 * reports which one the player picks. Init reads the options, fits the scroll area's height to the
 * space between the arrow and the menu's edge, shifts the content sideways to keep it inside the
 * screen edges, and then builds the panels one frame later in a coroutine. An empty item list
 * shows a single "no items" panel instead. Clicks on panels go through OnPanelPressed and raise
 * ItemSelected or DisabledPanelPressed, and disabling the menu returns the panels to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PutItemMenu : CommonMenu
{
    public const float BalloonScreenPaddingX = 10f;

    public const float MenuBorderWidth = 2f;

    [SerializeField]
    private HorizontalLayoutGroup mainContent;

    [SerializeField]
    private PutItemPanelPool itemPanelsPool;

    [SerializeField]
    private VerticalLayoutGroup itemPanelsParent;

    [SerializeField]
    private ScrollRect scroller;

    [SerializeField]
    private PutItemPanelNoItems prefabPutItemPanelNoItems;

    [SerializeField]
    private SpriteHolder itemsHolder;

    [SerializeField]
    private SpriteHolder barsHolder;

    [SerializeField]
    private SpriteHolder paintsHolder;

    [SerializeField]
    private SpriteHolder carParts;

    [SerializeField]
    private Transform header;

    [SerializeField]
    private TextV2 headerText;

    [SerializeField]
    private Corners corners;

    private PutItemPanelNoItems panelWithoutItems;

    private List<PutItemPanel> panels = new List<PutItemPanel>();

    public SpriteHolder ItemsHolder
    {
        get
        {
            return itemsHolder;
        }
    }

    public SpriteHolder CarPartsHolder
    {
        get
        {
            return carParts;
        }
    }

    public SpriteHolder PaintsHolder
    {
        get
        {
            return paintsHolder;
        }
    }

    public SpriteHolder BarsHolder
    {
        get
        {
            return barsHolder;
        }
    }

    /// <summary>
    /// Handlers get the menu, the chosen item and its icon; the empty default delegate lets Invoke
    /// run without a null check.
    /// </summary>
    public event Action<PutItemMenu, PutItemPanel.CollectableItemsWrapper, Image> ItemSelected = delegate
    {
    };
    
    public event Action<PutItemPanel> DisabledPanelPressed = delegate
    {
    };

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        scroller.gameObject.AddComponent<ScrollRectWatchDog>();
        // Clears any panels already placed under the parent in the prefab; Destroy takes effect at
        // the end of the frame.
        for (int i = 0; i < itemPanelsParent.transform.childCount; i++)
        {
            UnityEngine.Object.Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
        }
    }

    public override void Hide()
    {
        base.Hide();
        // Deactivates immediately and reports the hide as finished in the same call.
        gameObject.SetActive(false);
        RaiseHideFinished();
    }
    
    public void Init(PutItemMenuOptions options)
    {
        header.gameObject.SetActive(options.HeaderText != null);
        if (options.HeaderText != null)
        {
            headerText.text = options.HeaderText;
        }
        this.corners.Init(options.Corner, mainContent, false, true);
        mainContent.transform.localPosition = options.ArrowPosition;
        // Scrolls back to the top for each new set of items.
        scroller.normalizedPosition = new Vector2(0f, 1f);
        int numberOfElements = options.Items.Count();
        panels.Clear();
        RectTransform rectTransform = (RectTransform)transform;
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        LayoutElement scrollerLayoutElement = scroller.viewport.GetComponent<LayoutElement>();
        // With no items the "no items" panel is shown and preferredHeight is set to -1, which
        // tells Unity's layout to ignore the value, so no height is computed.
        if (numberOfElements == 0)
        {
            SetItemPanelWithoutItemsEnabled(true, options);
            scrollerLayoutElement.preferredHeight = -1f;
            CheckHorizontalMargin(rectTransform, corners);
            return;
        }
        SetItemPanelWithoutItemsEnabled(false, null);
        // Only Top and Bottom arrows are accepted when there are items; any other corner throws
        // here.
        if (options.Corner != Corners.CornerType.Top && options.Corner != Corners.CornerType.Bottom)
        {
            throw new ArgumentException("corner is " + options.Corner);
        }
        float num2 = options.ArrowPosition.y;
        // GetWorldCorners returns corners clockwise from the bottom-left, so a Top arrow measures
        // down to the bottom edge (index 0) and any other arrow up to the top edge (index 1).
        float num3 = rectTransform.InverseTransformPoint(corners[(options.Corner != Corners.CornerType.Top) ? 1 : 0]).y;
        float num4 = Mathf.Abs(num2 - num3) - 14f;
        if (headerText != null)
        {
            num4 -= header.GetComponent<LayoutElement>().minHeight;
        }
        // Needed height is 44 per item plus 1 between neighbours. For example, 5 items need 224;
        // if only 180 is available the scroller is capped at 180 and scrolls.
        float num5 = (float)numberOfElements * 44f + (float)(numberOfElements - 1);
        scrollerLayoutElement.preferredHeight = ((!(num5 > num4)) ? num5 : num4);
        CheckHorizontalMargin(rectTransform, corners);
        StartCoroutine(CoDelayedInitItems(options.Items.ToList(), (options.Chances != null) ? options.Chances.ToList() : null, options.IsSelected));
    }

    private void CheckHorizontalMargin(RectTransform menuTransform, Vector3[] menuCorners)
    {
        // Content is treated as reaching 71 either side of its x position, and it must stay 10
        // inside the menu's left and right edges.
        float num = 71f;
        float num2 = mainContent.transform.localPosition.x - num;
        float num3 = mainContent.transform.localPosition.x + num;
        float num4 = menuTransform.InverseTransformPoint(menuCorners[0]).x + 10f;
        float num5 = menuTransform.InverseTransformPoint(menuCorners[3]).x - 10f;
        float num6 = 0f;
        // Example: content at x -300 with the left edge at -360 gives a limit of -350 and a
        // content edge of -371, so the content moves right by 21.
        if (num2 < num4)
        {
            num6 = num4 - num2;
        }
        else if (num3 > num5)
        {
            num6 = 0f - (num3 - num5);
        }
        if (num6 != 0f)
        {
            mainContent.transform.localPosition += new Vector3(num6, 0f);
            // Corners get the opposite offset from the content, and the offset goes back to zero
            // when no shift is needed.
            corners.SetAnchoredOffset(new Vector2(0f - num6, 0f));
        }
        else
        {
            corners.SetAnchoredOffset(Vector2.zero);
        }
    }

    private IEnumerator CoDelayedInitItems(List<PutItemPanel.CollectableItemsWrapper> items, List<int> chances, Func<PutItemPanel.CollectableItemsWrapper, bool> isItemSelected)
    {
        yield return null;
        for (int i = 0; i < items.Count; i++)
        {
            // Chances are read by the same index as items, so that list must be at least as long;
            // -1 is passed when there are none.
            int chance = (chances == null) ? (-1) : chances[i];
            bool selected = isItemSelected?.Invoke(items[i]) ?? false;
            CreateItemPanel(items[i], true, selected, chance);
        }
        // Panels are sorted with PutItemPanel's own comparison, and their sibling indices are then
        // rewritten so the layout group shows them in that order.
        panels.Sort();
        UpdatePanelsOrder();
    }

    private void OnDisable()
    {
        if (itemPanelsPool == null)
        {
            return;
        }
        for (int num = panels.Count - 1; num >= 0; num--)
        {
            panels[num].PanelClicked -= OnPanelPressed;
            if (panels[num] != null)
            {
                itemPanelsPool.ReturnObject(panels[num]);
            }
        }
        panels.Clear();
    }

    /// <summary>
    /// Pooled panels are parented without keeping their world position, so they take the layout's
    /// positioning.
    /// </summary>
    private void CreateItemPanel(PutItemPanel.CollectableItemsWrapper wrapper, bool isEnabled, bool selected, int chance = -1)
    {
        PutItemPanel putItemPanel = itemPanelsPool.Get();
        RectTransform rectTransform = (RectTransform)putItemPanel.transform;
        rectTransform.SetParent(itemPanelsParent.transform, false);
        putItemPanel.Init(wrapper, selected, chance);
        putItemPanel.IsDisabled = !isEnabled;
        putItemPanel.PanelClicked += OnPanelPressed;
        panels.Add(putItemPanel);
    }

    private void SetItemPanelWithoutItemsEnabled(bool isEnabled, PutItemMenuOptions options)
    {
        // The "no items" panel is created once on first use and only switched on or off after
        // that.
        if (panelWithoutItems == null)
        {
            panelWithoutItems = UnityEngine.Object.Instantiate(prefabPutItemPanelNoItems);
            panelWithoutItems.transform.SetParent(itemPanelsParent.transform, false);
        }
        panelWithoutItems.gameObject.SetActive(isEnabled);
        if (isEnabled)
        {
            // Moved to the top of the list so it appears above any other children.
            panelWithoutItems.transform.SetAsFirstSibling();
            panelWithoutItems.Init(this, options);
        }
    }

    private void UpdatePanelsOrder()
    {
        int num = 0;
        foreach (PutItemPanel panel in panels)
        {
            panel.transform.SetSiblingIndex(num++);
        }
    }

    protected virtual void OnPanelPressed(PutItemPanel panel)
    {
        // Disabled panels raise DisabledPanelPressed instead of selecting their item.
        if (panel.IsDisabled)
        {
            DisabledPanelPressed.Invoke(panel);
        }
        else
        {
            ItemSelected.Invoke(this, panel.ItemObject, panel.ItemIcon);
        }
    }
}
