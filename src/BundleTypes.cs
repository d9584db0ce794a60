/// <summary>
/// Shop bundle names used by the map (the values are Shop.ShopBundleType's).
/// </summary>
public static class BundleTypes
{
    public static class ShopBundleType
    {
        public const Shop.ShopBundleType None = Shop.ShopBundleType.None;
    }
}
