/*
 * Fills a quest-reward card with one shop pack and handles buying it. Init stores the card, pack
 * sprite, pack group and index. Refresh rebuilds the card's UI and sets up either a real-money
 * purchase button or an in-game-currency button, depending on the group's pack type. While
 * enabled, the component marks the assistant pack panel as active and listens for shop purchase
 * events. It plays the flying-reward animation only when a purchase matches this card's product.
 * Event handlers use the card stored by Init, so Init must run before any purchase completes.
 */
using Billing;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Component on PrefabInstance that describes shop assistant pack
/// </summary>
public class ShopCardRefresher : MonoBehaviour, QuestRewardCard.IQuestRewardCardRefresher {
    private int packIndex;
    private Sprite packSprite;
    private ShopUtils.ShopPacks packInfo;
    private QuestRewardCard card;

    public void Init(QuestRewardCard card, Sprite packSprite, ShopUtils.ShopPacks packInfo, int packIndex) {
        this.card = card;
        this.packIndex = packIndex;
        this.packSprite = packSprite;
        this.packInfo = packInfo;
    }


    public void Refresh(QuestRewardCard card) {
        // Clears everything first, so only the elements activated below and the chosen buy button
        // stay visible.
        card.UI.ClearAll();

        card.UI.Activate(QuestRewardCard.Element.canvas);
        card.UI.Activate(QuestRewardCard.Element.cardLayout);
        card.UI.ImageSprite(QuestRewardCard.Element.packImage, packSprite);

        QuestReward reward = packInfo.GetRewardByIndex(packIndex);
        card.UI.GetInstance<RewardPanel>(QuestRewardCard.Element.titleRewardInstance).Set(reward, false, false);

        switch (packInfo.PackType) {
            case ShopUtils.ShopPack.Coins:
            case ShopUtils.ShopPack.Supply:
            case ShopUtils.ShopPack.LegendaryBoxes:
                // These pack types are assumed to come from IAPPacks; the cast throws if packInfo
                // is another kind.
                ShopUtils.IAPPacks iapPacks = (ShopUtils.IAPPacks)packInfo;
                ButtonBuyRealCurrency ButtonBuyRealCurrency = card.UI.GetElement<ButtonBuyRealCurrency>(QuestRewardCard.Element.hugeBtnBuyRealCurrency);
                ButtonBuyRealCurrency.gameObject.SetActive(true);
                ProductId productId = iapPacks.GetProductId(packIndex);
                // The product id is captured in the lambda, so the click handler buys the product
                // this card showed at refresh time.
                ButtonBuyRealCurrency.Init(productId, iapPacks, () => OnRealCurrencyButtonClicked(productId));
                break;
            case ShopUtils.ShopPack.CoinsForCurrency:
            case ShopUtils.ShopPack.BoxesForCurrency:
                ShopUtils.PacksForCurrency packsForCurrency = (ShopUtils.PacksForCurrency)packInfo;
                ButtonBuyBig ButtonBuyGameCurrency = card.UI.GetElement<ButtonBuyBig>(QuestRewardCard.Element.hugeBtnBuyGameCurrency);
                ButtonBuyGameCurrency.gameObject.SetActive(true);
                ButtonBuyGameCurrency.Init(packsForCurrency.GetCostByIndex(packIndex), OnBuyPackForCurrencyButtonClicked);
                break;
            default:
                // An unknown pack type only logs, so the card shows its pack image and reward with
                // no buy button.
                Debug.LogError("Undefined type of assistant pack shop panel content: " + packInfo.PackType, card);
                break;
        }
    }



    private void OnEnable() {
        Shop.Instance.IsAssistantPackShopPanelActive = true;

        // Both shop events are unsubscribed in OnDisable, so a disabled card never animates a
        // purchase.
        Shop.Instance.CoinPacksBoughtForIAP += OnCoinPackBoughtForIAP;
        Shop.Instance.BoxPackBoughtForIAP += OnBoxPackBought;
    }

    private void OnDisable() {
        Shop.Instance.IsAssistantPackShopPanelActive = false;

        Shop.Instance.CoinPacksBoughtForIAP -= OnCoinPackBoughtForIAP;
        Shop.Instance.BoxPackBoughtForIAP -= OnBoxPackBought;
    }
    

    private void OnCoinPackBoughtForIAP(ProductId id) {
        // Compares the object reference, so only a card built from ShopUtils.CoinPacksInfo that
        // holds the bought product reacts.
        if (packInfo != ShopUtils.CoinPacksInfo ||
            ShopUtils.CoinPacksInfo.GetProductId(packIndex) != id)
            return;

        card.UI.GetInstance<RewardPanel>(QuestRewardCard.Element.titleRewardInstance)
               .AnimateFlyingReward(ShopUtils.CoinPacksInfo.GetRewardByProductID(id));
    }

    private void OnBoxPackBought(ShopUtils.IAPPacks packs, ProductId id) {
        if (packInfo != packs ||
            packs.GetProductId(packIndex) != id)
            return;

        card.UI.GetInstance<RewardPanel>(QuestRewardCard.Element.titleRewardInstance)
               .AnimateFlyingReward(packs.GetRewardByProductID(id));
    }

    private void OnBuyPackForCurrencyButtonClicked() {
        ShopUtils.PacksForCurrency packsForCurrency = (ShopUtils.PacksForCurrency)packInfo;
        QuestReward price = packsForCurrency.GetCostByIndex(packIndex);
        // Stops silently if the currency cannot be spent. The reward is given only after a
        // successful spend.
        if (!ShopUtils.TrySpendCurrency(price))
            return;

        QuestReward reward = packsForCurrency.GetRewardByIndex(packIndex);
        // A clone is given, so the reward object held by the pack definition is left unchanged.
        reward.Clone().Give();
        Analytics.Instance.LogRewardReceived("Shop.BuyPackForCurrency", reward);

        card.UI.GetInstance<RewardPanel>(QuestRewardCard.Element.titleRewardInstance)
               .AnimateFlyingReward(reward);
        card.DoJumpAnimation();
    }

    /// <summary>
    /// Only requests payment here. The reward animation comes later through the purchase events
    /// that this component listens to while enabled.
    /// </summary>
    private void OnRealCurrencyButtonClicked(ProductId productId) {
        StoreService.Instance.RequestPayment(productId);
        card.DoJumpAnimation();
    }
}
