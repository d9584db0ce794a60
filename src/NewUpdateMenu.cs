/*
 * Tells the player about an update and grants them a number of shop packs, with a caption chosen
 * by whether they had bought before. Init stores the pack count and fills the reward panel; either
 * button later hands out those packs and closes the menu, and the support button also opens a help
 * conversation. Show and Hide drive a background fade and a canvas-group fade, and Hide
 * deactivates the object only after its fade ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class NewUpdateMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private RawImage fadeImage;

    [SerializeField]
    private TextV2 caption0;

    [SerializeField]
    private TextV2 caption1;

    [SerializeField]
    private TextV2 caption2;

    [SerializeField]
    private TextV2 caption3;

    [SerializeField]
    private TextV2 captionSupport;

    [SerializeField]
    private TextV2 captionOkButton;

    [SerializeField]
    private TextV2 captionSupportButton;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private Button buttonSupport;

    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    private RewardPanel rewardPanel;

    /// <summary>
    /// Pack count from Init, reused when a button is pressed.
    /// </summary>
    private int packsToGive;

    protected override void Awake()
    {
        base.Awake();
        caption0.text = LocalizationManager.Instance.Get("gui.menu.newupdate.thankyou");
        caption1.text = LocalizationManager.Instance.Get("gui.menu.newupdate.epicupdate");
        caption2.text = LocalizationManager.Instance.Get("gui.menu.newupdate.explanations");
        captionSupport.text = LocalizationManager.Instance.Get("gui.menu.newupdate.support");
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        buttonSupport.onClick.AddListener(OnButtonSupportClicked);
        captionOkButton.text = LocalizationManager.Instance.Get("gui.btn.ok");
        captionSupportButton.text = LocalizationManager.Instance.Get("gui.btn.support");
    }

    public override void ShowFade()
    {
        // The fade image is optional; without it the fade calls do nothing.
        if (fadeImage != null)
        {
            fadeImage.DOFade(0.6f, 0.1f);
        }
    }

    public override void HideFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0f, 0.1f);
        }
    }

    /// <summary>
    /// Call before either button can be pressed, because GivePacks uses the reward panel that
    /// ResetRewardPanel fetches here.
    /// </summary>
    public void Init(bool hadPlayerPurchased, int packsToGive)
    {
        this.packsToGive = packsToGive;
        ResetRewardPanel(packsToGive);
        // A player who had purchased sees the restore text; anyone else sees the gift text.
        string key = (!hadPlayerPurchased) ? "gui.menu.newupdate.gift" : "gui.menu.newupdate.restore";
        caption3.text = LocalizationManager.Instance.Get(key);
    }

    private void ResetRewardPanel(int packsToGive)
    {
        // The panel instance is fetched once and reused; later calls only reset it and set the box
        // count.
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        }
        rewardPanel.Reset();
        rewardPanel.SetShopBoxes(Shop.Box.Shop_Box1, packsToGive);
    }

    public override void Show()
    {
        base.Show();
        ShowFade();
        canvasGroup.alpha = 1f;
    }

    public override void Hide()
    {
        base.Hide();
        // Alpha is forced to 1 so the fade always runs from fully visible, then the object is
        // deactivated and listeners told only when the tween completes.
        canvasGroup.alpha = 1f;
        canvasGroup.DOFade(0f, ShowTime).OnComplete(delegate
        {
            base.gameObject.SetActive(value: false);
            RaiseHideFinished();
        });
        HideFade();
    }

    private void OnButtonOkClicked()
    {
        GivePacks(packsToGive);
        RaiseMenuClosed();
    }

    private void OnButtonSupportClicked()
    {
        // Packs are granted before the help conversation opens, so choosing support does not lose
        // the gift.
        GivePacks(packsToGive);
        RaiseMenuClosed();
        HelpShiftHandler.Instance.ShowConversationDialog("NewUpdate");
    }

    private void GivePacks(int packsToGive)
    {
        // Zero or negative counts grant nothing and play no animation.
        if (packsToGive > 0)
        {
            // Pack-change events are suspended before claiming, then the packs are shown flying in
            // from the reward panel as a reward of packsToGive boxes.
            Shop.Instance.SuspendEventPacksChanged();
            Migration.Instance.ClaimPacks();
            QuestReward questReward = new QuestReward();
            questReward.Packs[Shop.Box.Shop_Box1] = packsToGive;
            rewardPanel.AnimateFlyingReward(questReward, null, false);
        }
    }
}
