/*
 * Keeps one callback object alive across scene loads and forwards the conversion data string it
 * receives to AppsFlyerManager.
 */
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
    static private bool isInited = false;

    private void Awake()
    {
        // Any later copy destroys its own game object, so only the first instance survives.
        if (isInited)
        {
            Destroy(this.gameObject);
            return;
        }

        isInited = true;
        DontDestroyOnLoad(this.gameObject);
    }

    // Mark: AppsFlyerTracker delegate methods
    public void didReceiveConversionData(string conversionData)
    {
        print("AppsFlyerTrackerCallbacks:: got conversion data = " +
            conversionData);
        AppsFlyerManager.Instance.OnConversionDataReceived(conversionData);
    }


}
