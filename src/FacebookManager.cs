/*
 * Owns the single set of Facebook components, builds them in a fixed order in the private
 * constructor, and passes login state on to them. Init runs each component's Init in list order,
 * then subscribes to login state changes. It then replays the current state right away, so the
 * components learn about a session that already exists. A logged-out state sends OnLogout to every
 * component and a logged-in state sends OnLogin; any other state is ignored.
 */
using System.Collections.Generic;

public class FacebookManager
{
    static FacebookManager instance = new FacebookManager();
    public static FacebookManager Instance { get { return instance; } }
    List<FbComponent> fbComponents = new List<FbComponent>();

    private FacebookManager()
    {
        fbLogin = new FbLogin();
        fbFriends = new FbFriends();
        fbEvents = new FbEvents();
        fbPictures = new FbPicturesStorage();
        // FbRequests is the only component that receives the manager itself.
        fbRequests = new FbRequests(this);

        fbComponents.Add(fbLogin);
        fbComponents.Add(fbFriends);
        fbComponents.Add(fbEvents);
        fbComponents.Add(fbPictures);
        fbComponents.Add(fbRequests);
    }

    public const string GraphUrlBase = "https://graph.facebook.com/v2.10/";

    FbLogin fbLogin;
    public static FbLogin FbLogin { get { return instance.fbLogin; } }
    FbFriends fbFriends;
    public static FbFriends FbFriends { get { return instance.fbFriends; } }
    FbEvents fbEvents;
    public static FbEvents FbEvents { get { return instance.fbEvents; } }
    FbPicturesStorage fbPictures;
    public static FbPicturesStorage FbPicturesStorage { get { return instance.fbPictures; } }
    FbRequests fbRequests;
    public static FbRequests FbRequests { get { return instance.fbRequests; } }

    public void Init()
    {
        foreach (var fbComponent in fbComponents)
        {
            fbComponent.Init();
        }

        fbLogin.SessionStateChanged += FbLogin_SessionStateChanged;
        // The event reports only later changes, so the current state has to be replayed here.
        FbLogin_SessionStateChanged(fbLogin.State);
    }

    private void FbLogin_SessionStateChanged(FbLogin.LoginState state)
    {
        if (state == FbLogin.LoginState.LoggedOut)
        {
            foreach (var fbComponent in fbComponents)
            {
                fbComponent.OnLogout();
            }
        }
        else if (state == FbLogin.LoginState.LoggedIn)
        {
            foreach (var fbComponent in fbComponents)
            {
                fbComponent.OnLogin();
            }
        }
    }
}
