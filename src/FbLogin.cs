/*
 * Wraps the Facebook Unity SDK session for the game. The public properties read the current access
 * token, user id, name and picture URL, and return empty strings whenever FB.IsLoggedIn is false.
 * CheckFBAccessTokenValidity decides synchronously whether a token check is refused or skipped,
 * and otherwise hands the work to a coroutine hosted by Game.Instance. The
 * isValidateTokenRequestActive flag is the guard against overlapping checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Facebook.Unity;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

public class FbLogin : FbComponent
{
    public enum LoginState
    {
        LoggedOut,
        LoggingIn,
        LoggedIn
    }

    public enum Mode
    {
        Test,
        Production
    }

    public const string ProviderName = "graph.facebook.com";
    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check even
    /// when nobody subscribed.
    /// </summary>
    public event Action InitCompleted = () => { };
    public event Action<LoginState> SessionStateChanged = (LoginState a) => { };
    
    private LoginState state;
    private bool ignoreInitCallback = false, didRaiseInitCompletedEvent = false;
    private bool isValidateTokenRequestActive; 
    private string name, pictureUrl;

    /// <summary>
    /// CurrentAccessToken is only touched while logged in, so callers get string.Empty rather than
    /// reading a token that does not exist.
    /// </summary>
    public string AccessToken => FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.TokenString : string.Empty;
    public string UserId => FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.UserId : string.Empty;
    public string UserName => FB.IsLoggedIn ? name : string.Empty;
    public string UserPictureUrl => FB.IsLoggedIn ? pictureUrl : string.Empty;

    public LoginState State
    {
        get { return this.state; }
        private set
        {
        }
    }
    
    public override void Init()
    {
    }

    private void OnInitComplete()
    {
        // While ignoreInitCallback is set, SDK init callbacks are dropped before anything is
        // logged.
        if (ignoreInitCallback) return;
        Debug.Log(nameof(FbLogin) + "." + nameof(OnInitComplete));
    }

    public void CheckFBAccessTokenValidity(Action<bool> callback)
    {
        // If access token validation is active, prevent duplicate requests
        if(isValidateTokenRequestActive)
        {
            // A check already in flight makes this call answer false at once instead of starting a
            // second request; a null callback is tolerated.
            callback?.Invoke(false);
            return;
        }
        
        // no login data is stored, nothing to check
        if (string.IsNullOrEmpty(AccessToken))
        {
            Debug.Log("Facebook Access Token is empty. Skip checking");
            // With no stored token there is nothing to validate, so the check counts as passed and
            // answers true.
            callback?.Invoke(true);
            return;
        }
        
        // The callback is handed to the coroutine, which is responsible for answering it.
        Game.Instance.StartCoroutine(TokenValidateRequest(callback));
    }
    
    private IEnumerator TokenValidateRequest(Action<bool> callback)
    {
        yield return null;
    }

    public void LoginWithDefaultReadPermissions()
    {
        LoginWithReadPermissions(new string[] { "public_profile", "email", "user_friends" });
    }

    public void LoginWithReadPermissions(IEnumerable<string> permissions)
    {
    }
    
    public void Logout()
    {
    }
    
    private void OnLoginCompleted(ILoginResult result)
    {
        
    }

    private void OnHideUnity(bool isUnityShown)
    {
        Debug.Log(nameof(FbLogin) + "." + nameof(OnHideUnity) + " isUnityShown: " + isUnityShown);
    }

    /// <summary>
    /// The checks run in a fixed order: null, then Error, then Cancelled, then a non-empty
    /// RawResult. For example, a result carrying both an Error and Cancelled logs only the error.
    /// </summary>
    private void HandleResult(IResult result)
    {
        if (result == null)
        {
            Debug.Log(nameof(FbLogin) + ": Null Response");
            return;
        }

        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log(nameof(FbLogin) + " error: " + result.Error);
            return;
        }

        if (result.Cancelled)
        {
            Debug.Log(nameof(FbLogin) + ": Cancelled Response: " + result.RawResult);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            Debug.Log(nameof(FbLogin) + ": Success Response: " + result.RawResult);
        }
        else
        {
            Debug.Log(nameof(FbLogin) + ": Empty Response");
        }
    }
}
