using System;

/// <summary>
/// Keeps the privacy terms state in the server save.
/// </summary>
public class PrivacyManager : SaveGame.ISaveable
{
    public State PrivacyState { get; private set; }

    private static PrivacyManager instance = new PrivacyManager();
    public static PrivacyManager Instance { get { return instance; } }
    public event Action Accepted = () => { };
    private const string PrivacyIsAcceptedSaveKey = "Privacy.IsAccepted";

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Stored as an int so OnLoad can fold it back into range.
        saverServer.SaveItem(PrivacyIsAcceptedSaveKey, (int) PrivacyState);
    }

    public void CleanupBeforeOnLoad()
    {
    }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        int state;
        PrivacyManager.State loadedState;
        if (loaderServer.LoadItem(PrivacyIsAcceptedSaveKey, out state, (int)PrivacyManager.State.NeedAccept))
        {
            // The modulo maps out-of-range values into the enum: 3 becomes AcceptedByUser, 2
            // becomes NeedAccept.
            loadedState = (PrivacyManager.State)(state % (int)PrivacyManager.State.Count) ;
        }
        else
        {
            // Nothing asks a player without a saved state, so consent starts as given; a saved
            // withdrawal is kept.
            loadedState = State.AcceptedByUser;
        }

        PrivacyState = loadedState;
    }

    public void Accept()
    {
        // Accepted is raised only on the change, not on repeat calls.
        if (PrivacyState != State.AcceptedByUser)
        {
            PrivacyState = State.AcceptedByUser;
            Accepted();
        }
    }

    public void WithdrawConsent()
    {
        // Raises no event; the withdrawal is saved and kept by the next load.
        PrivacyState = State.NeedAccept;
    }

    public enum State
    {
        NeedAccept = 0,
        AcceptedByUser,

        /// <summary>
        /// Number of states, used as the modulo in OnLoad; keep it last.
        /// </summary>
        Count
    }
}
