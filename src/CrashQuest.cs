/*
 * Marks a special quest as active when started anew, and persists that flag on the server saver
 * next to the base quest state under the Quest.Crash. prefix.
 */
using UnityEngine;

public class CrashQuest : SpecialQuest
{
  public CrashQuest()
  {
  }

  public bool IsActive {
    get;
    private set;
  }

  public void ActivateNew()
  {
    Debug.Log("CrashQuest.ActivateNew");
    // The base state is reset before the flag is set, so each activation starts fresh.
    ResetQuest();
    IsActive = true;
  }
  
  public void Disable()
  {
    IsActive = false;
  }

  public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
  {
    OnSave("Quest.Crash.", saverLocal, saverServer);
    saverServer.SaveItem("Quest.Crash.IsActive", IsActive);
  }

  public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
  {
    OnLoad("Quest.Crash.", loaderLocal, loaderServer);
    // With no saved flag, the quest loads as inactive.
    IsActive = loaderServer.LoadItem("Quest.Crash.IsActive", false);
    if(IsActive)
    {
      Debug.Log("CrashQuest.OnLoad, IsActive:true");
    }
  }
}
