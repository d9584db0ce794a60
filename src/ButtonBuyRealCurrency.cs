/*
 * Shows the store price and discount for one real-money product and keeps the price current. Init
 * stores the product id, fills in the discount and the price, and binds the click handler. While
 * enabled, the component listens to StoreService price updates and refreshes only for its own
 * product.
 */
using Billing;
using static Billing.ShopUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonBuyRealCurrency : MonoBehaviour
{
    [SerializeField] private TextV2 price = null;
    [SerializeField] private TextV2 discount = null;
    [SerializeField] private Image discountImage = null;
    [SerializeField] private Button buttonBuy = null;

    private ProductId product;

    public void Init(ProductId product, IAPPacks packInfo, UnityAction onClick)
    {
        this.product = product;
        UpdateDiscount(packInfo);
        UpdatePrice(StoreService.Instance.GetInAppById(product));
        buttonBuy.onClick.RemoveAllListeners();
        buttonBuy.onClick.AddListener(onClick);
    }

    private void OnEnable()
    {
        StoreService.Instance.ProductInfoReceived += OnProductInfoReceived;
    }

    private void OnDisable()
    {
        StoreService.Instance.ProductInfoReceived -= OnProductInfoReceived;
    }

    private void OnProductInfoReceived(InApp iap)
    {
        // Updates for other products are ignored, so many buttons can share the one event.
        if (product != iap.ProductId)
        {
            return;
        }
        UpdatePrice(iap);
    }

    private void UpdateDiscount(IAPPacks packInfo)
    {
        var discountAmount = packInfo.GetDiscount(product);
        discount.text = string.Format("{0}%", discountAmount);
        // A zero discount hides the badge, although the text still reads "0%".
        discountImage.gameObject.SetActive(discountAmount != 0);
    }

    private void UpdatePrice(InApp iap)
    {
        price.text = iap.GetPriceString(iap.Price, null, "C");
    }
}
