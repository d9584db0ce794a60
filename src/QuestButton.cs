/*
 * Quest button for the special quests. InitSpecial sets Type, picks a head sprite and the starting
 * red-mark and tap art, and hooks the click handler; for Trader and the two video quests it also
 * hooks a manager event. SetCompleted overrides the base to swap the button's normal and pressed
 * sprites to gold, green or red by Type. Clicks clear the quest's new state and red mark before
 * raising the base click event. Unsubscribe detaches the same manager events that InitSpecial
 * attached, so it depends on Type being unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuestButton : BaseQuestButton
{
    [SerializeField]
    private SpriteHolder questTapHolder;

    [SerializeField]
    private UnityEngine.Transform headHolder;

    [SerializeField]
    private Image imageHead;

    [SerializeField]
    private UnitsHeadsStorage heads;

    /// <summary>
    /// Head holder's resting local y, captured in Awake so pointer presses offset from a fixed
    /// origin.
    /// </summary>
    private float headMaskOriginY;

    protected override void Awake()
    {
        base.Awake();

        headMaskOriginY = headHolder.localPosition.y;
    }

    /// <summary>
    /// Throws for TimeBoxes, Offers, ValuePack and WeeklyEvent. DailyQuest only gets a sprite,
    /// leaving mark and art unset here.
    /// </summary>
    public void InitSpecial(QuestType questType)
    {
        Type = questType;
        SetBalloonText();

        Sprite sprite = null;

        switch (questType)
        {
            case QuestType.CrashSupport:
                sprite = heads.GetSprite(UnitsHeadsStorage.Head.radio);
                SetRedMark(SpecialQuestManager.Instance.CrashQuest.IsNew);
                SetCompleted(false);
                break;

            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
                CommonVideoInit();
                break;

            // RateGame and DownloadDA always start flagged for the completion animation, with no
            // IsNew check.
            case QuestType.RateGame:
                sprite = heads.GetSprite(UnitsHeadsStorage.Head.bill);
                PrepareToAnimateAsCompleted();
                break;

            case QuestType.DailyQuest:
                sprite = heads.GetSprite(UnitsHeadsStorage.Head.bill);
                break;

            case QuestType.Trader:
                sprite = heads.GetSprite(UnitsHeadsStorage.Head.seller);
                SetRedMark(SellerManager.Instance.IsNew);
                SetCompleted(false);
                // Keeps the red mark in step with the seller's new state, and is removed in
                // Unsubscribe.
                SellerManager.Instance.IsNewStateChanged += OnTraderIsNewStateChanded;
                break;

            case QuestType.DownloadDA:
                sprite = heads.GetSprite(UnitsHeadsStorage.Head.deadahead);
                PrepareToAnimateAsCompleted();
                break;
            
            case QuestType.Inbox:
                sprite = heads.GetSprite(UnitsHeadsStorage.Head.fuel);
                SetRedMark(SpecialQuestManager.Instance.Inbox.IsNew);
                SetCompleted(false);
                break;

            case QuestType.Roulette:
                sprite = heads.GetSprite(UnitsHeadsStorage.Head.spin);
                SetRedMark(SpecialQuestManager.Instance.RouletteQuest.IsNew);
                SetCompleted(false);
                break;

            default:
                throw new InvalidOperationException("Init special quest with wrong type: " + questType);
        }

        // Video quests set their sprite inside CommonVideoInit and leave this null.
        if (sprite != null)
        {
            SetHeadSprite(sprite);
        }

        Button.onClick.AddListener(OnSpecialQuestButtonClicked);
    }

    /// <summary>
    /// Coins uses the coin head and stamina the fuel head. A reward waiting to be claimed flags the
    /// completion animation; otherwise the red mark follows IsNew.
    /// </summary>
    private void CommonVideoInit()
    {
        var videoQuest = SpecialQuestManager.Instance.GetVideoQuest(Type);
        videoQuest.Claimed += OnVideoQuestRewardClaimed;

        Sprite sprite = null;

        if (Type == QuestType.CoinsVideo)
        {
            sprite = heads.GetSprite(UnitsHeadsStorage.Head.coin);
        }
        else
        {
            sprite = heads.GetSprite(UnitsHeadsStorage.Head.fuel);
        }


        SetHeadSprite(sprite);

        if (videoQuest.IsWaitingForClaim)
        {
            PrepareToAnimateAsCompleted();
        }
        else
        {
            SetRedMark(videoQuest.IsNew);
            SetCompleted(false);
        }
    }

    /// <summary>
    /// After the reward is claimed the button drops the mark and returns to the green,
    /// not-completed art.
    /// </summary>
    private void OnVideoQuestRewardClaimed()
    {
        SetRedMark(false);
        SetCompleted(false);
    }

    /// <summary>
    /// Builds sprite names from the enum name: Green gives "quest_green" and the pressed sprite
    /// "quest_green_tap". SpriteState is a struct, so it is copied, changed and assigned back for
    /// the change to reach the button.
    /// </summary>
    private void SetQuestTap(QuestTap tap)
    {
        string str = "quest_" + tap.ToString().ToLowerInvariant();
        Button.image.sprite = questTapHolder.GetSprite(str);
        var spriteState = Button.spriteState;
        spriteState.pressedSprite = questTapHolder.GetSprite(str + "_tap");
        Button.spriteState = spriteState;
    }

    private void SetHeadSprite(Sprite head)
    {
        imageHead.sprite = head;
        // Resizes the image to the new sprite's own pixel size.
        imageHead.SetNativeSize();
    }

    public override void Unsubscribe()
    {
        switch (Type)
        {
            case QuestType.Trader:
                SellerManager.Instance.IsNewStateChanged -= OnTraderIsNewStateChanded;
                break;
            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
                SpecialQuestManager.Instance.GetVideoQuest(Type).Claimed -= OnVideoQuestRewardClaimed;
                break;
        }

        base.Unsubscribe();
    }

    /// <summary>
    /// Lowers the head by 3 units from the saved origin. Setting an absolute y keeps repeated
    /// presses from adding up.
    /// </summary>
    public void OnPointerDown(PointerEventData data)
    {
        var newPos = headHolder.localPosition;
        newPos.y = headMaskOriginY - 3f;
        headHolder.localPosition = newPos;
    }

    public void OnPointerUp(PointerEventData data)
    {
        var newPos = headHolder.localPosition;
        newPos.y = headMaskOriginY;
        headHolder.localPosition = newPos;
    }

    private void OnTraderIsNewStateChanded(bool isNew)
    {
        SetRedMark(isNew);
    }

    /// <summary>
    /// CrashSupport and Inbox always show red, and the other fixed types show green whatever
    /// isCompleted says. Only the video quests and DailyQuest switch to gold when completed. Offers
    /// and ValuePack throw.
    /// </summary>
    public override void SetCompleted(bool isCompleted)
    {
        switch (Type)
        {
            case QuestType.CrashSupport:
            case QuestType.Inbox:
                SetQuestTap(QuestTap.Red);
                break;

            case QuestType.TimeBoxes:
            case QuestType.RateGame:
            case QuestType.Trader:
            case QuestType.DownloadDA:
            case QuestType.Roulette:
            case QuestType.WeeklyEvent:
                SetQuestTap(QuestTap.Green);
                break;

            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
            case QuestType.DailyQuest:
                SetQuestTap(isCompleted ? QuestTap.Gold : QuestTap.Green);
                break;

            default:
                throw new InvalidOperationException("unexpected QuestType: " + Type);
        }
    }

    private void OnSpecialQuestButtonClicked()
    {
        switch (Type)
        {
            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
                var videoQeust = SpecialQuestManager.Instance.GetVideoQuest(Type);
                // While a reward waits to be claimed the mark stays on, but the new state is
                // removed either way.
                if (!videoQeust.IsWaitingForClaim)
                {
                    SetRedMark(false);
                }

                videoQeust.RemoveNewState();
                break;

            case QuestType.CrashSupport:
                SpecialQuestManager.Instance.CrashQuest.RemoveNewState();
                SetRedMark(false);
                break;
            
            case QuestType.RateGame:
                SpecialQuestManager.Instance.RateGameQuest.RemoveNewState();
                SetRedMark(false);
                break;
                
            case QuestType.DownloadDA:
                SpecialQuestManager.Instance.CrossPromoQuestDA.RemoveNewState();
                SetRedMark(false);
                break;
                
            case QuestType.Inbox:
                SpecialQuestManager.Instance.Inbox.RemoveNewState();
                SetRedMark(false);
                break;

            case QuestType.Roulette:
                SpecialQuestManager.Instance.RouletteQuest.RemoveNewState();
                SetRedMark(false);
                break;
            
            case QuestType.WeeklyEvent:
                SpecialQuestManager.Instance.WeeklyEventQuest.RemoveNewState();
                SetRedMark(false);
                break;
        }
        
        // Types without a case here, such as Trader and DailyQuest, only raise the event.
        RaiseButtonClicked();
    }

    private enum QuestTap
    {
        Gold,
        Green,
        Red
    }
}
