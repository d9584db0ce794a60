/*
 * Builds a horizontally scrolling strip of set cards and scrolls it to the relevant set when the
 * menu is initialised. Awake creates a normal card for every visible set (IDs 1 up to
 * VisibleSetCount), then a "coming soon" card for each configured ID beyond that range, so a
 * card's child index is its set ID minus one. Init picks the set to centre, and
 * CenterForCardPosition turns that index into a clamped content X. ScrollToPosition then animates
 * to that X while the menu is locked. Tapping a card goes through EnterToSet, which shows a
 * warning or changes the active set before closing.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SetSelectMenu_v2 : WindowMenu
{
    [SerializeField] private SetSelectCard setSelectCardPrefab;
    [SerializeField] private TextV2 textChoose;
    [SerializeField] private ScrollRect scroll;
    [SerializeField] private HorizontalLayoutGroup cardsGroup;

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

        for (int setId = 1; setId <= SetManager.VisibleSetCount; setId++)
        {
            SetSelectCard setSelectCard = Instantiate(setSelectCardPrefab);
            setSelectCard.transform.SetParent(scroll.content, false);
            setSelectCard.Init(setId, EnterToSet, SetSelectCard.CardMode.Default);
        }

        foreach (int setId in WebConfigParams.Instance.ComingSoonSets.IDs)
        {
            // Configured IDs that are already visible sets are skipped, so no set gets two cards.
            if (setId <= SetManager.VisibleSetCount)
            {
                continue;
            }

            SetSelectCard setSelectCard = Instantiate(setSelectCardPrefab);
            setSelectCard.transform.SetParent(scroll.content, false);
            setSelectCard.Init(setId, EnterToSet, SetSelectCard.CardMode.ComingSoon);
        }
    }

    public void Init(bool notificationIsActive = false)
    {
        if (SetManager.Instance.IsViewedOnce)
        {
            // On later visits the strip goes straight to the newly available set when a
            // notification is pending, and to the active set otherwise.
            int setId = notificationIsActive ? SetManager.Instance.NewAwalibleSet() : SetManager.Instance.ActiveSet;
            // Cards for sets 1..N sit at child indices 0..N-1, hence the minus one.
            float xForCentralization = CenterForCardPosition(setId - 1);
            ScrollToPosition(xForCentralization, 1);
        }
        else
        {
            Action callback = null;
            if (notificationIsActive)
            {
                // This only runs after the first-visit sweep below ends, so centring on the new
                // set happens once the strip is back at the left end.
                callback = () =>
                {
                    int setId = notificationIsActive ? SetManager.Instance.NewAwalibleSet() : SetManager.Instance.ActiveSet;
                    float xForCentralization = CenterForCardPosition(setId - 1);
                    ScrollToPosition(xForCentralization, 1);
                };
            }

            // On the first visit the content is snapped to the left end to record that X, then
            // snapped to the right end. After a 0.5 s pause it animates back to the left over 2 s,
            // sweeping past every card. MarkAsViewedOnce makes later calls take the direct branch.
            float xLeft = SetScrollToLeft();
            SetScrollToRight();
            ScrollToPosition(xLeft, 2, callback, 0.5f);
            SetManager.Instance.MarkAsViewedOnce();
        }
    }

    public override void Show()
    {
        base.Show();
        textChoose.text = LocalizationManager.Instance.Get("menu.SetSelect.Choose");
        MenuManager.Instance.ShowBar(MenuManager.Bar.StarBar);
    }

    public override void Hide()
    {
        base.Hide();
        MenuManager.Instance.MoveAllBarsToBack();
    }

    /// <summary>
    /// Returns the content X that puts the card's centre in the middle of the viewport, clamped so
    /// the content never scrolls past either end. It also sets the content width as a side effect.
    /// Example: with width 200, spacing 20, 5 children and a 600-wide viewport, content is 1080 and
    /// the limit is 240. Index 2 gives centre 540 and result 0. Index 0 gives centre 100 and raw
    /// 440, which is clamped to 240.
    /// </summary>
    private float CenterForCardPosition(int cardIndex)
    {
        float cardWidth = setSelectCardPrefab.GetComponent<LayoutElement>().preferredWidth;
        float spacing = cardsGroup.spacing;

        float xForCentralization = (cardWidth + spacing) * cardIndex + cardWidth / 2.0f;

        // The count includes "coming soon" cards, since they are children of the same content.
        float contentSize = cardWidth * scroll.content.childCount + spacing * (scroll.content.childCount - 1);
        scroll.content.sizeDelta = new Vector2(contentSize, scroll.content.sizeDelta.y);
        float distanceToCenter = contentSize / 2.0f;
        float scrollWidth = scroll.viewport.rect.width;
        float distanceBetweenLimits = (contentSize - scrollWidth) / 2.0f;
        float resultX = distanceToCenter - xForCentralization;

        if (resultX > distanceBetweenLimits)
        {
            resultX = distanceBetweenLimits;
        }
        else if (resultX < -distanceBetweenLimits)
        {
            resultX = -distanceBetweenLimits;
        }

        return resultX;
    }

    private void EnterToSet(SetSelectCard card)
    {
        // The checks run in order: coming soon, then locked (with a stars-needed message), then
        // switch or simply close.
        if (card.Mode == SetSelectCard.CardMode.ComingSoon)
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("menu.SetSelect.ComingSoonWarn"));
            return;
        }

        int setId = card.SetId;
        if (SetManager.Instance.IsSetUnlocked(setId) == false)
        {
            int starsNeeded = SetManager.Instance.GetStarsNeeded(setId);
            string message = string.Format("{0} {1} {2} {3}", LocalizationManager.Instance.Get("menu.SetSelect.Collect"),
                starsNeeded, LocalizationManager.Instance.Get("menu.SetSelect.Stars"),
                LocalizationManager.Instance.Get("menu.SetSelect.ToUnlock"));
            WarningMessageManager.Instance.ShowMessage(message);
            return;
        }

        // Change set if needed 
        SetManager setManager = SetManager.Instance;
        if (setManager.ActiveSet != setId)
        {
            // The menu closes only through ChangeSet's callback, after the switch has finished.
            setManager.ChangeSet(setId, RaiseMenuClosed);
        }
        else
        {
            RaiseMenuClosed();
        }
    }

    private float SetScrollToLeft() //scroll to left
    {
        scroll.horizontalNormalizedPosition = 0;
        return scroll.content.anchoredPosition.x;
    }

    private float SetScrollToRight() // scroll to right
    {
        scroll.horizontalNormalizedPosition = 1;
        return scroll.content.anchoredPosition.x;
    }

    private void ScrollToPosition(float targetX, float duration = 0.4f, Action callbackAfterAnimation = null, float delay = 0)
    {
        float destinationPosition = targetX;

        // A zero duration jumps at once, without locking or touching FPS.
        if (duration == 0)
        {
            scroll.content.SetAnchoredPosX(destinationPosition);
        }
        else
        {
            // Input stays locked until the sequence completes; Unlock and the optional callback
            // run only from OnComplete.
            Lock();

            FpsManager.Instance.PushHighFps("setSelectMenu_ScrollToPosition");

            Sequence sequence = DOTween.Sequence();

            if (delay > 0.0f)
            {
                sequence.AppendInterval(delay);
            }

            sequence.Append(
                scroll.content.DOAnchorPosX(destinationPosition, duration).SetEase(Ease.InOutQuart));

            sequence.OnComplete(() =>
            {
                Unlock();
                if (callbackAfterAnimation != null)
                {
                    callbackAfterAnimation();
                }
            });

            // The FPS pop sits in OnKill, which DOTween also fires when an auto-killed sequence
            // completes, so it is paired with the push both on normal completion and on early
            // kill.
            sequence.OnKill(() =>
            {
                FpsManager.Instance.PopFps("setSelectMenu_ScrollToPosition");
            });
        }
    }
}
