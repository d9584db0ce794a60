/*
 * Shows shop content for whichever value pack is currently active, ignoring the requested content
 * type. On init it starts the bundle timer with the ValuePack discount service and selects the
 * image section named by the bundle info. On refresh it fills the three titles with localized
 * text.
 */
using UnityEngine;

public class APshopContent_valuePack : AssistantPackShopContent
{
    [SerializeField] private ShopBundleTimer shopBundleTimer = null;
    [SerializeField] private SectionSelector sectionSelector = null;
    [SerializeField] private TextV2 topTitle;
    [SerializeField] private TextV2 labelTitle;
    [SerializeField] private TextV2 labelDescription;

    protected override void CustomContentInit(ContentType requireContentType)
    {
        base.CustomContentInit(requireContentType);

        var bundleType = GetShopBundleType(requireContentType);
        shopBundleTimer.Init(bundleType, false, Discount.ServiceTypes.ValuePack);

        var bundleInfo = Shop.Instance.GetShopBundleInfo(bundleType);
        sectionSelector.ActiveSectionIndex = bundleInfo.Image;
    }

    /// <summary>
    /// Returns ActiveValuePack, so requireContentType has no effect on which bundle is shown.
    /// </summary>
    protected override Shop.ShopBundleType GetShopBundleType(ContentType requireContentType)
    {
        return Shop.Instance.ActiveValuePack;
    }

    protected override void CustomContentRefresh()
    {
        base.CustomContentRefresh();

        topTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.valuePack.topTitle");
        labelTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.content.valuePack.labelTitle");
        labelDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.content.valuePack.labelDescription");
    }
}
