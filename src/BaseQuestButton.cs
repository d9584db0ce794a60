/*
 * Base behaviour for a quest button on the quests panel: it holds the button, a red mark image and
 * a text balloon, and exposes a click event that subclasses raise from their own listeners.
 * Subclasses set Type, and call PrepareToAnimateAsCompleted to flag the button. AnimateAsCompleted
 * later plays a shake sequence from the QuestAnimation component added in Awake, then shows the
 * balloon. SetCompleted is empty here and QuestButton overrides it to change the button art.
 * Unsubscribe, called from OnDestroy, is where subclasses detach their handlers.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BaseQuestButton : MonoBehaviour
{
    [SerializeField]
    private Button button;

    /// <summary>
    /// Synonymous with "RedMark" meaning the button is marked with a "NEW!" notification
    /// </summary>
    [SerializeField]
    private Image imageNew; //   RedMark 

    [SerializeField]
    private CanvasGroup groupBalloon;

    [SerializeField]
    private TextV2 textBalloon;

    /// <summary>
    /// Completion tween, cleared through its OnKill hook.
    /// </summary>
    private Sequence sequenceCompleted;

    public event Action<BaseQuestButton> ButtonClicked = _ => { };
    /// <summary>
    /// Stays 0 until set, and 0 names no QuestType member, so OnAppearedOnQuestsPanel would throw
    /// and SetBalloonText would use the generic key.
    /// </summary>
    public QuestType Type { get; protected set; }
    public bool NeedAnimateAsCompleted { get; set; }
    public bool IsInteractable => button.interactable;
    public bool LastSibling { get; set; }
    public QuestAnimation QuestAnimation { get; private set; }
    public Button Button => button;

    protected Image ImageNew => imageNew;

    protected virtual void Awake()
    {
        groupBalloon.gameObject.SetActive(false);
        QuestAnimation = gameObject.AddComponent<QuestAnimation>();
    }

    protected virtual void OnDestroy()
    {
        // Stops the completion sequence, then lets subclasses detach their event handlers.
        TweenUtils.KillAndNull(ref sequenceCompleted);
        Unsubscribe();
    }

    public void Init(QuestsPanel.PanelType panelType)
    {
        QuestAnimation.Init(panelType == QuestsPanel.PanelType.Left);
    }

    public void Init(QuestsPanel.PanelType panelType, QuestType type)
    {
        Type = type;
        Init(panelType);
    }

    public virtual void Unsubscribe()
    {

    }

    protected void RaiseButtonClicked()
    {
        ButtonClicked?.Invoke(this);
    }

    /// <summary>
    /// RateGame and DownloadDA have their own balloon keys, and every other type uses the generic
    /// completion key.
    /// </summary>
    protected void SetBalloonText()
    {
        string balloonTextKey;

        switch (Type)
        {
            case QuestType.RateGame:
                balloonTextKey = "gui.menu.rate.needfeedback";
                break;
            case QuestType.DownloadDA:
                balloonTextKey = "quest.firstDeadAhead.balloon";
                break;
            default:
                balloonTextKey = "quest.complete";
                break;
        }
        textBalloon.text = LocalizationManager.Instance.Get(balloonTextKey);
    }

    public void SetRedMark(bool active)
    {
        ImageNew.gameObject.SetActive(active);
    }

    virtual public void SetCompleted(bool isCompleted)
    {
    }

    /// <summary>
    /// Starts from the not-completed look with a transparent balloon. After the shake, the mark and
    /// completed look come on, then a 0.3 s wait, the balloon is shown, fades in over 0.1 s, holds
    /// 2 s and fades out over 0.3 s: 2.7 s in all after the shake. The balloon object stays active
    /// at alpha 0 afterwards.
    /// </summary>
    public void AnimateAsCompleted()
    {
        NeedAnimateAsCompleted = false;
        SetRedMark(false);
        SetCompleted(false);
        groupBalloon.alpha = 0f;

        // Kill(false) stops a running sequence without completing it, so its pending callbacks
        // don't fire.
        sequenceCompleted?.Kill(false);
        sequenceCompleted = QuestAnimation.CreateSequenceShake();
        // Nulls the field when this sequence is killed, which DOTween by default also does on
        // completion.
        sequenceCompleted.OnKill(() => sequenceCompleted = null);
        sequenceCompleted.
            AppendCallback(() =>
            {
                SetRedMark(true);
                SetCompleted(true);
            }).
            AppendInterval(0.3f).
            AppendCallback(() =>
            {
                groupBalloon.gameObject.SetActive(true);
            }).
            Append(groupBalloon.DOFade(1f, 0.1f)).
            AppendInterval(2f).
            Append(groupBalloon.DOFade(0f, 0.3f));

        sequenceCompleted.Play();
    }

    public void DisableButton()
    {
        button.interactable = false;
    }

    /// <summary>
    /// Every named QuestType has a case, so the throw is reached only for values such as 0 or 3.
    /// Trader sets a SellerManager flag instead of calling a quest method.
    /// </summary>
    public void OnAppearedOnQuestsPanel()
    {
        switch (Type)
        {
            case QuestType.CrashSupport:
                SpecialQuestManager.Instance.CrashQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
                SpecialQuestManager.Instance.GetVideoQuest(Type).SetAppearedOnQuestsPanel();
                break;
            case QuestType.TimeBoxes:
                SpecialQuestManager.Instance.TimeBoxesQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestType.Roulette:
                SpecialQuestManager.Instance.RouletteQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestType.RateGame:
                SpecialQuestManager.Instance.RateGameQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestType.DownloadDA:
                SpecialQuestManager.Instance.CrossPromoQuestDA.SetAppearedOnQuestsPanel();
                break;
            case QuestType.Trader:
                SellerManager.Instance.DidAppearOnQuestsPanel = true;
                break;
            case QuestType.Offers:
                SpecialQuestManager.Instance.OffersQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestType.ValuePack:
                SpecialQuestManager.Instance.ValuePackQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestType.DailyQuest:
                SpecialQuestManager.Instance.DailyQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestType.Inbox:
                SpecialQuestManager.Instance.Inbox.SetAppearedOnQuestsPanel();
                break;
            case QuestType.WeeklyEvent:
                SpecialQuestManager.Instance.WeeklyEventQuest.SetAppearedOnQuestsPanel();
                break;
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Flags the button for a later AnimateAsCompleted, showing the mark and the not-completed look
    /// until then.
    /// </summary>
    protected void PrepareToAnimateAsCompleted()
    {
        NeedAnimateAsCompleted = true;
        
        SetRedMark(true);
        SetCompleted(false);
    }

    /// <summary>
    /// CoinsVideo is 2 and StaminaVideo 4, then the rest count up to DailyQuest at 14, so 0 and 3
    /// name no member.
    /// </summary>
    public enum QuestType
    {
        CrashSupport = 1,
        CoinsVideo,
        StaminaVideo = 4,
        TimeBoxes,
        RateGame,
        Trader,
        Offers,
        DownloadDA,
        Inbox,
        Roulette,
        WeeklyEvent,
        ValuePack,
        DailyQuest,
    }
}
