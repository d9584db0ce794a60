namespace Plugins
{
    /// <summary>
    /// Build number and date that the build pipeline writes in. A build made outside that
    /// pipeline keeps these values.
    /// </summary>
    public static class BuildNumber
    {
        /// <summary>
        /// Digits only, so development and test builds get their letter suffix.
        /// </summary>
        public const string Number = "0";

        public const string Date = "unknown";
    }
}
