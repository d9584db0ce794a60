/*
 * Keeps one persistent object that opens Helpshift FAQ and conversation screens and receives the
 * SDK's session callbacks. Each Show call first installs the SDK and logs in for the current
 * platform. Then, unless a session is open or an opening began within the last second, it builds
 * custom metadata from analytics parameters and account ids and passes it to the SDK. The session
 * callbacks and a one-second coroutine clear the opening flag, so repeated taps do not request a
 * second screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Helpshift;

public class HelpShiftHandler : MonoBehaviour
{
    private static HelpShiftHandler instance;
	public static HelpShiftHandler Instance 
	{
		get
		{
			return instance;
		}
	}

    /// <summary>
    /// Native install routine linked into the iOS player; it is called only on iOS, before the SDK
    /// instance is fetched.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void DAZWIOSHelpshift_install();

    private HelpshiftSdk help;

    /// <summary>
    /// True between the session-began and session-ended callbacks.
    /// </summary>
    private bool hsIsOpen = false;
    /// <summary>
    /// Set when a screen is requested and cleared by a session callback or by OpeningDelay,
    /// whichever comes first; while set, further requests are blocked.
    /// </summary>
    private bool hsOpeningStart = false;

    private void Awake()
    {
		if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
		
		instance = this;

        DontDestroyOnLoad(gameObject);
    }

    private void OnApplicationQuit()
    {
        if (help != null)
        {
            help.onApplicationQuit();
        }
    }

    private void InitHelpShift()
    {
        // Runs on every Show call, before the open check, so the platform install and the login
        // with a user built from null values repeat each time.
        if (Utils.Platform.IsIOS)
        {
            DAZWIOSHelpshift_install();
            help = HelpshiftSdk.getInstance();
        }
        else if (Utils.Platform.IsAndroid)
        {
            help = HelpshiftSdk.getInstance();
            help.install("YOUR_HELPSHIFT_API_KEY",
                "torralio.helpshift.com", "YOUR_HELPSHIFT_APP_ID");
        }
        else
        {
            help = HelpshiftSdk.getInstance();
        }

        HelpshiftUser loginUser = new HelpshiftUser.Builder(null, null).build();
        help.login(loginUser);
    }

    // ---- Helpshift SDK Defined Callback Handlers.------
    // Callbacks defined by the SDK which are used for listening to various
    // events related to chat/FAQ session.

    //
    // Get notification related callbacks
    //

    public void didReceiveInAppNotificationCount(string count)
    {
        Debug.Log("In-app Notification count : " + count);
    }

    public void didReceiveNotificationCount(string count)
    {
        Debug.Log("Notification async count : " + count);
    }

    // Called when the SDK's chat screen is opened. You can use this callback
    // to prevent the user from switching screens while s/he is in SDK's workflow.
    public void helpshiftSessionBegan(string message)
    {
        Debug.Log("Helpshift Session Began with message: " + message);
        hsIsOpen = true;
        hsOpeningStart = false;
    }

    public void helpshiftSessionEnded(string message)
    {
        Debug.Log("Helpshift Session ended with message: " + message);
        hsIsOpen = false;
        hsOpeningStart = false;
    }

    public void updateMetaData(string nothing)
    {
        Debug.Log("Helpshift Update metadata with string: " + nothing);
    }

    /// <summary>
    /// Extends the global analytics parameters with a Game Center id, or a Google id if there is
    /// none, plus Facebook and Cognito ids and the optional origin. Dictionary.Add throws if the
    /// parameters already hold any of these keys.
    /// </summary>
    private Dictionary<string, object> GetConfigMap(string issueOrigin)
    {
        Dictionary<string, object> configMap = new Dictionary<string, object>();

        // Helpshift custom metadata
        Dictionary<string, object> customMetadata = Analytics.Instance.GetGlobalParameters();

		if (!string.IsNullOrEmpty(SyncManager.Instance.GameCenterId))
			customMetadata.Add("gamecenter_id", SyncManager.Instance.GameCenterId);
		else if (!string.IsNullOrEmpty(SyncManager.Instance.GoogleSub))
			customMetadata.Add("google_id", SyncManager.Instance.GoogleSub);
		
		customMetadata.Add("facebook_id", FacebookManager.FbLogin.UserId);
        customMetadata.Add("cognito_id", AWSCognito.Instance.IdentityId);
        
		// custom metadata
		if (!string.IsNullOrEmpty(issueOrigin))
			customMetadata.Add("issue_origin", issueOrigin);
		
        configMap.Add("hs-custom-metadata", customMetadata);

        return configMap;
    }

    // call this method to open FAQ screen
    public void ShowFAQ(string issueOrigin)
    {
        InitHelpShift();

        // Returns without opening anything while a session is open or an opening is pending, but
        // only after InitHelpShift has already run.
        if (hsIsOpen || hsOpeningStart)
            return;

        this.hsOpeningStart = true;
        this.StartCoroutine(this.OpeningDelay());

        var configMap = GetConfigMap(issueOrigin);

        help.showFAQs(configMap);
    }

    // call this method to open chat screen
    public void ShowConversationDialog(string issueOrigin)
    {
        InitHelpShift();

        if (hsIsOpen || hsOpeningStart)
            return;

        this.hsOpeningStart = true;
        this.StartCoroutine(this.OpeningDelay());

        var configMap = GetConfigMap(issueOrigin);

        help.showConversation(configMap);
    }

    private IEnumerator OpeningDelay()
    {
        yield return new WaitForSeconds(1);
        this.hsOpeningStart = false;
    }
}
