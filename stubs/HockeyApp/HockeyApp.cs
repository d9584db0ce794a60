// Stand-in for the HockeyApp crash-reporting plug-ins (HockeyAppIOS, HockeyAppAndroid): report nothing; no crash is ever recorded.
using UnityEngine;

public class HockeyAppIOS : MonoBehaviour
{
    public static bool WasGameCrashed { get { return false; } }

    public void Init() { }
}

public class HockeyAppAndroid : MonoBehaviour
{
    public static bool WasGameCrashed { get { return false; } }
}
