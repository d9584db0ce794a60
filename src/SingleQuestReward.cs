/*
 * Shows a single quest reward: icon, glow, optional animation, characteristic panels, reward panel
 * and titles. Init registers the serialized widgets in a RefreshHelper under Element keys and then
 * calls RefreshContent. RefreshContent asks RewardResources for the reward's single Data and
 * switches widgets on only as the Data requires. AppearAnimation and AnimateFlyingReward use the
 * same helper, so they only work after Init.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SingleQuestReward : MonoBehaviour
{
    [SerializeField]
    private Image itemLight;
    [SerializeField]
    private Image itemIcon;
    [SerializeField]
    private Image carPartBg;
    [SerializeField]
    private PrefabInstance rewardPanelInstance;
    [SerializeField]
    private PrefabInstance smallCharacteristicInstance;
    [SerializeField]
    private Animator itemIconAnimator;

    [SerializeField] 
    private TextV2 topTitle;
    [SerializeField]
    private TextV2 bottomTitle;

    [SerializeField]
    private TextV2 debugTitle;

    private bool showTopTitle;

    private RefreshHelper UI { get; set; }
    public QuestReward Reward { get; private set; }

    /// <summary>
    /// Keys for RefreshHelper entries. The icon's RectTransform is registered twice:
    /// itemIconRectTransform is used for scaling, and itemIconRect for the appear tween.
    /// </summary>
    enum Element
    {
        None,
        
        itemLight,
        itemIcon,
        rewardPanelInstance,
        smallCharacteristicInstance,
        carPartBg,
        itemIconAnimator,
        itemIconRectTransform,

        topTitle,
        bottomTitle,

        debugTitle,

        itemIconRect,
        rewardPanelInstanceRect,
        smallCharacteristicInstanceRect,
        bottomTitleRect,

    }


    /// <summary>
    /// Init must run before any other public method, because it creates the UI helper they all use.
    /// </summary>
    public void Init(QuestReward reward, bool hideResolved, bool showTopTitle, bool showDebugTitle)
    {
        Reward = reward;
        this.showTopTitle = showTopTitle;

        this.UI = new RefreshHelper();

        this.UI.Push(Element.itemLight, itemLight);
        this.UI.Push(Element.itemIcon, itemIcon);
        this.UI.Push(Element.rewardPanelInstance, rewardPanelInstance);
        this.UI.Push(Element.smallCharacteristicInstance, smallCharacteristicInstance);
        this.UI.Push(Element.carPartBg, carPartBg);
        this.UI.Push(Element.itemIconAnimator, itemIconAnimator);

        this.UI.Push(Element.itemIconRectTransform, itemIcon.rectTransform);

        if (showTopTitle) {
            this.UI.Push(Element.topTitle, topTitle);
        } else {
            // A hidden top title is never registered with the helper, and RefreshContent skips it
            // too.
            topTitle.gameObject.SetActive(false);
        }

        this.UI.Push(Element.bottomTitle, bottomTitle);

        this.UI.Push(Element.debugTitle, debugTitle);

        this.UI.Push(Element.itemIconRect, itemIcon.rectTransform);
        this.UI.Push(Element.rewardPanelInstanceRect, rewardPanelInstance.transform);
        this.UI.Push(Element.smallCharacteristicInstanceRect, smallCharacteristicInstance.transform);
        this.UI.Push(Element.bottomTitleRect, bottomTitle.transform);

        // Throws from GetSingleRewardData if the reward resolves to zero or several entries.
        RefreshContent(hideResolved, showDebugTitle);
    }

    public void AppearAnimation()
    {
        // The icon starts 12 units along Y and the other elements start at -2. Each then springs
        // back to its original Y.
        TweenRectY(Element.itemIconRect, 12);
        TweenRectY(Element.rewardPanelInstanceRect, -2);
        TweenRectY(Element.smallCharacteristicInstanceRect, -2);
        TweenRectY(Element.bottomTitleRect, -2);
    }

    private void TweenRectY(Element element, float dy)
    {
        var data = this.UI.GetData(element);
        // Inactive elements are left in place, so widgets that RefreshContent did not show are not
        // moved.
        if (!data.Target.gameObject.activeSelf)
            return;

        var tween = data.Tween;
        // Kills any running tween so repeated calls restart the motion instead of stacking tweens
        // on one transform.
        TweenUtils.KillAndNull(ref tween);
        data.Tween = null;

        var rect = data.Target as RectTransform;
        rect.anchoredPosition = new Vector2(0, dy);
        // Moves back to the stored original anchored Y over one second with elastic easing. The
        // OnKill callback clears the stored tween so later calls don't kill a finished one.
        data.Tween = rect.DOAnchorPosY(data.OriginalAnchoredPosition.y, 1f).SetEase(Ease.OutElastic).OnKill(() => { data.Tween = null; });
    }

    private void RefreshContent(bool hideResolved, bool showDebugTitle)
    {
        RewardResources.Data r = Game.Instance.RewardResources.GetSingleRewardData(Reward, hideResolved);

        // Clears before filling, so optional widgets skipped below stay in their cleared state.
        this.UI.ClearAll();

        this.UI.ImageSprite(Element.itemIcon, r.Icon);

        if (r.CharacteristicsInit != null)
        {
            var panelList = this.UI.GetInstance<SmallCharacteristicsPanelsList>(Element.smallCharacteristicInstance);
            r.CharacteristicsInit(panelList);
        }

        if (r.Animator != null)
        {
            this.UI.Animator(Element.itemIconAnimator, r.Animator, r.AnimationStateName);
        }
        // Uses the scale from Data: (2,2,1) by default, 3 for animated buffs and 1 for units.
        this.UI.LocalScale(Element.itemIconRectTransform, r.IconScale);

        if (r.RequirePartBG)
        {
            this.UI.Activate(Element.carPartBg);
        }

        // Shows the reward panel for the whole reward, for example amounts for currency, stamina,
        // XP or boxes.
        if (r.RequireRewardPanel)
        {
            var rewardPanel = this.UI.GetInstance<RewardPanel>(Element.rewardPanelInstance);
            rewardPanel.Set(Reward, false, false);
        }


        this.UI.ImageSprite(Element.itemLight, r.Light);

        if (showTopTitle)
        {
            this.UI.Text(Element.topTitle, r.Category);
        }

        // Only set when the Data has a bottom title, which is true for buffs and for paints with
        // hideResolved off.
        if (r.BottomTitle != null)
        {
            this.UI.Text(Element.bottomTitle, r.BottomTitle);
        }

        if (showDebugTitle)
        {
            // The debug title shows the reward's saved string form.
            this.UI.Text(Element.debugTitle, Reward.SaveToString()); 
        }
    }

    public void AnimateFlyingReward(QuestReward reward, FlyingMoney.Options options = FlyingMoney.Options.None) {
        Game.Instance.FlyingRewardAnimator.AnimateReward(reward, SetStartPosition, null, options);
    }

    private void SetStartPosition(RewardType rewardType, FlyingRewardAnimator.Positions positions) {
        Image startPositionImage;
        // Box rewards start their flight from the matching image in the reward panel. All other
        // rewards start from the item icon.
        switch (rewardType) {
            case RewardType.ShopBox1:
            case RewardType.LegBox:
                RewardPanel rewardPanel = this.UI.GetInstance<RewardPanel>(Element.rewardPanelInstance);
                startPositionImage = rewardPanel.GetImageForRewardType(rewardType);
                break;
           default:
                startPositionImage = itemIcon;
                break;
        }

        positions.StartPosition = new FlyingMoney.AnimPosition(startPositionImage);
    }
}
