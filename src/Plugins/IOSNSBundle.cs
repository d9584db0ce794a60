namespace Plugins
{
    /// <summary>
    /// Bridge to NSBundle. The App Store receipt exists only in an iOS app bundle, so elsewhere
    /// there is none.
    /// </summary>
    public static class IOSNSBundle
    {
        public static string GetBase64EncodedAppStoreReceipt()
        {
            return string.Empty;
        }
    }
}
