/*
 * Holds a quest's "new" flag and its "appeared on the quests panel" flag, and saves and loads both
 * through the server saver under a caller-supplied prefix. ResetQuest returns both to their fresh
 * state.
 */
using SaveGame;

public class SpecialQuest
{
    public bool IsNew { get; protected set; }

    public bool DidAppearOnQuestsPanel { get; private set; }

    public void ResetQuest()
    {
        IsNew = true;
        DidAppearOnQuestsPanel = false;
    }

    public void RemoveNewState()
    {
        IsNew = false;
    }

    public void SetAppearedOnQuestsPanel()
    {
        DidAppearOnQuestsPanel = true;
    }

    public void OnSave(string prefix, ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem(prefix + "IsNew", IsNew);
        saverServer.SaveItem(prefix + "DidAppearOnQuestsPanel", DidAppearOnQuestsPanel);
    }

    public void OnLoad(string prefix, ILoader loaderLocal, ILoader loaderServer)
    {
        // Missing keys load as new and not yet shown, the same state that ResetQuest produces.
        IsNew = loaderServer.LoadItem(prefix + "IsNew", true);
        DidAppearOnQuestsPanel = loaderServer.LoadItem(prefix + "DidAppearOnQuestsPanel", false);
    }
}
