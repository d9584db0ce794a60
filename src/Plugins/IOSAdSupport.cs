namespace Plugins
{
    /// <summary>
    /// Bridge to the iOS advertising identifier. Without iOS there is none, so it is empty and no
    /// id is reported.
    /// </summary>
    public static class IOSAdSupport
    {
        public static string IDFA
        {
            get { return string.Empty; }
        }
    }
}
