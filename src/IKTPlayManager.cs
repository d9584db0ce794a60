using System;
using System.Collections.Generic;

/// <summary>
/// What KTPlayDeeplink needs from a KTPlay community manager, real or simulated.
/// </summary>
public interface IKTPlayManager
{
    event Action NowAvailableChanged;
    event Action NowKTPlayShowingChanged;

    /// <summary>
    /// Game deeplink ids (such as "SetDiscussion_12") mapped to KTPlay's own ids.
    /// </summary>
    Dictionary<string, string> GameDeepLinkToKTplayID { get; }

    bool NowKTPlayShowing { get; }
    bool NowKTPlayEnabled { get; }
    bool ObjectInstantiated { get; }
    bool SupportedEnviroment { get; }

    KTPlayStarter InstantiateKTP();

    void OpenDeepLink(string deeplinkID);
}
