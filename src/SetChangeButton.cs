/*
 * Menu button that shows the active set's title and opens the set selection menu. While enabled,
 * it listens for set changes and for changes in the total earned stars. Both events recheck a
 * tutorial balloon on the button, and a set change also rewrites the title. A click passes whether
 * the notification object is currently active into SetSelectMenu_v2.Init.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

public class SetChangeButton : MonoBehaviour
{
    [SerializeField]
    private Button smallButton;
    [SerializeField]
    private TextV2 stageContent;
    [SerializeField]
    private RectTransform setSelectMenuNotification;

    public RectTransform Notification
    {
        get { return setSelectMenuNotification; }
    }

    private BalloonMessage newSetBalloon;

    private void Awake()
    {
        smallButton.onClick.AddListener(() => ButtonClicked());
    }

    private void OnEnable()
    {
        SetManager.Instance.SetChanged += UpdateButton;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
        // Run once on enable because events raised while the button was disabled were not
        // received, so the title and balloon could be stale.
        UpdateButton();
    }

    private void OnDisable()
    {
        SetManager.Instance.SetChanged -= UpdateButton;
        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
    }

    private void UpdateButton()
    {
        stageContent.text = string.Format(LocalizationManager.Instance.Get("menu.StageSelect.Title"), SetManager.Instance.ActiveSet);

        CheckNewSetBalloon();
    }

    private void OnTotalEarnedStarsChanged(int a, int b)
    {
        CheckNewSetBalloon();
    }

    private void CheckNewSetBalloon()
    {
        bool needBalloon = SetManager.Instance.IsTutorialActive();

        Transform parent = smallButton.transform;
        Func<BalloonMessage> factory = () => MenuManager.Instance.BottomButtonsPanel.CommonBalloonSpawn("gui.balloon.upgradetutorial.btn.newSet", parent, Corners.CornerType.Top);

        // The field is passed by ref with a deferred spawn factory, so CheckBalloon can create or
        // clear the stored balloon itself.
        MapController.Instance.BalloonMsgManager.CheckBalloon(needBalloon, ref newSetBalloon, factory);
    }

    private void ButtonClicked()
    {
        var notificationIsActive = Notification.gameObject.activeSelf;

        MenuManager.Instance.Present<SetSelectMenu_v2>(m => m.Init(notificationIsActive));
    }
}
