/// <summary>
/// For process testing
/// </summary>
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reports enabled, instantiated and supported, so Open goes straight to login and never calls
/// InstantiateKTP.
/// </summary>
public class KTPlayFakeManager : IKTPlayManager
{
    public event System.Action NowAvailableChanged = () => { };
    public event System.Action NowKTPlayShowingChanged = () => { };

    public Dictionary<string, string> GameDeepLinkToKTplayID { get { return KTPlayManager.Instance.GameDeepLinkToKTplayID; } }
    public bool NowKTPlayShowing { get; private set; }
    public bool NowKTPlayEnabled { get { return true; } }
    public bool ObjectInstantiated { get { return true; } }
    public bool SupportedEnviroment { get { return true; } }

    public KTPlayFakeManager()
    {
        // Raised before anyone can subscribe, so only the empty default handler runs.
        NowAvailableChanged();
    }

    public KTPlayStarter InstantiateKTP()
    {
        throw new System.Exception("KTPlayFakeManager shouldn't try to InstantiateKTP");
    }

    public void OpenDeepLink(string deeplinkID)
    {
        // The deeplinkID is ignored; the simulation runs on the Game instance's coroutine runner.
        Game.Instance.StartCoroutine(KTPlaySimulation());
    }

    IEnumerator KTPlaySimulation()
    {
        // Showing turns on after 2 seconds and off 5 seconds later, driving the process through
        // InsideKTPlay to Ready.
        yield return new WaitForSeconds(2f);
        NowKTPlayShowing = true;
        NowKTPlayShowingChanged();

        // Wait a little
        yield return new WaitForSeconds(5f);
        NowKTPlayShowing = false;
        NowKTPlayShowingChanged();
    }
}
