/*
 * Quest button for the time boxes. Init sets Type and the balloon text, flags the completion
 * animation when a box can be claimed or otherwise shows the quest's new state, and listens to
 * TimeBoxes for claim and viewed changes, which Unsubscribe removes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TimeBoxesQuestButton : BaseQuestButton
{
    private QuestsPanel panel;
    private BalloonMessage balloon;

    public void Init(QuestsPanel panel)
    {
        Type = QuestType.TimeBoxes;

        this.panel = panel;
        
        SetBalloonText();
        
        if (TimeBoxes.Instance.CanClaim)
        {
            PrepareToAnimateAsCompleted();
        }
        else
        {
            SetRedMark(SpecialQuestManager.Instance.TimeBoxesQuest.IsNew);
            SetCompleted(false);
        }

        Button.onClick.AddListener(OnButtonClicked);
        
        if (!TimeBoxes.Instance.IsTutorialDone)
        {
            var text = LocalizationManager.Instance.Get("gui.balloon.openBox");
            // Tutorial hint shown to the right of the button for 10 s, or until the boxes are
            // viewed.
            balloon = MapController.Instance.BalloonMsgManager.SpawnBalloon(text, Button.transform, Corners.CornerType.Right, false, MsgDuration: 10f);
        }
        
        TimeBoxes.Instance.CanClaimStateChanged += OnTimeBoxClaimStateChanged;
        TimeBoxes.Instance.TimeBoxesViewed += OnTimeBoxesViewed;
    }

    private void OnButtonClicked()
    {
        RaiseButtonClicked();
    }

    public override void Unsubscribe()
    {
        TimeBoxes.Instance.CanClaimStateChanged -= OnTimeBoxClaimStateChanged;
        TimeBoxes.Instance.TimeBoxesViewed -= OnTimeBoxesViewed;

        base.Unsubscribe();
    }

    private void OnTimeBoxClaimStateChanged(bool canClaim)
    {
        if (canClaim)
        {
            // Becoming claimable hands this button to the panel's completed-quest animation.
            panel.AnimateCompletedQuest(this);
        }
        else
        {
            SetRedMark(SpecialQuestManager.Instance.TimeBoxesQuest.IsNew);
            SetCompleted(false);
        }
    }

    private void OnTimeBoxesViewed()
    {
        SpecialQuestManager.Instance.TimeBoxesQuest.RemoveNewState();
        // Once the boxes are viewed, the mark stays on only while a box can be claimed.
        SetRedMark(TimeBoxes.Instance.CanClaim);

        if (balloon != null)
        {
            balloon.Close();
            balloon = null;
        }
    }
}
