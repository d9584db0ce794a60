/// <summary>
/// Value pack names used outside the shop (value packs are Shop.ShopBundleType values, see
/// Shop.ActiveValuePack).
/// </summary>
public static class ShopValuePackType
{
    public const Shop.ShopBundleType None = Shop.ShopBundleType.None;
}
