namespace Utils
{
  public static class Platform
  {
    public static bool IsIOS
    {
      get
      {
        #if UNITY_IOS
        return true;
        #else
        return false;
        #endif
      }
    }

    public static bool IsAndroid
    {
      get
      {
        #if UNITY_ANDROID
        return true;
        #else
        return false;
        #endif
      }
    }

    public static bool IsWindows
    {
      get
      {
        #if UNITY_IPHONE || UNITY_EDITOR || UNITY_ANDROID
        return false;
        #else
        return true;
        #endif
      }
    }

    public static bool IsWSA
    {
      get
      {
        #if UNITY_WSA
        return true;
        #else
        return false;
        #endif
      }
    }

    public static string PlatformString
    {
      get
      {
        string result = null;
        if (IsIOS)
        {
          result = "iOS";
        }
        else if (IsAndroid)
        {
          result = "Android";
        }
        else if (IsWindows)
        {
          result = "Windows";
        }

        return result ?? "default";
      }
    }
  }
}
