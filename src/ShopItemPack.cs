/// <summary>
/// Shop pack ids used outside the shop; InvalidId is the value of "no pack" (Shop.ActiveShopBundle
/// and Shop.ActiveValuePack give it when nothing is on offer).
/// </summary>
public static class ShopItemPack
{
    public const Shop.ShopBundleType InvalidId = Shop.ShopBundleType.None;
}
