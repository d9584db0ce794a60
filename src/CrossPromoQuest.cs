/*
 * Drives a quests-panel entry that promotes another app, chosen by a PromoType; the per-type
 * lookups only handle DownloadDA and throw for anything else. It listens to total-stars and
 * stamina changes and raises NeedCheckForCreateButton when stars first reach the threshold or
 * stamina hits zero outside battle loading, so callers can ask IsNeedOnPanel. ShowLater defers the
 * next appearance by a cooldown, MenuShowed logs, hides and resets the quest, and the cooldown end
 * is saved per type. Dispose drops the event subscriptions.
 */
using System;

public class CrossPromoQuest : SpecialQuest, System.IDisposable
{
  public enum PromoType
  {
    None,
    DownloadDA,
  }

  private PromoType promoType;
  private DateTime cooldownEnd;

  public CrossPromoQuest(PromoType promoType)
  {
    this.promoType = promoType;
    MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
  }

  /// <summary>
  /// Starting both events with an empty delegate lets the class raise them without a null check.
  /// </summary>
  public event Action NeedCheckForCreateButton = delegate {};
  
  public event Action HideFromPanel = delegate {};

  private string GetPrefix()
  {
    // The enum formats as its name, so DownloadDA gives the prefix
    // Quest.CrossPromoQuest.DownloadDA.
    return string.Format("Quest.CrossPromoQuest.{0}.", promoType);
  }

  public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
  {
    string prefix = GetPrefix();
    OnSave(prefix, saverLocal, saverServer);
    saverServer.SaveItem(prefix + "cooldownEnd", cooldownEnd);
  }

  public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
  {
    string prefix = GetPrefix();
    OnLoad(prefix, loaderLocal, loaderServer);
    // DateTime.MinValue as default means no cooldown is pending when nothing was saved.
    cooldownEnd = loaderServer.LoadItem(prefix + "cooldownEnd", DateTime.MinValue);
  }

  private TimeSpan GetCooldownTime()
  {
    switch (promoType)
    {
      case PromoType.DownloadDA:
        return WebConfigParams.Instance.CrossPromoDA_Cooldown;
      default:
        throw new Exception("CrossPromoQuest.GetCooldownTime() unexpected PromoType: " + promoType);
    }
  }

  private int GetStarsNeeded()
  {
    switch (promoType)
    {
      case PromoType.DownloadDA:
        return WebConfigParams.Instance.CrossPromoDA_Stars;
      default:
        throw new Exception("CrossPromoQuest.GetStarsNeeded() unexpected PromoType: " + promoType);
    }
  }

  public void ShowLater()
  {
    // IsNeedOnPanel returns false until NTP time reaches this point, unless the quest has already
    // appeared on the panel.
    cooldownEnd = ConfigAndDateLoader.Instance.NTPBasedDate + GetCooldownTime();
  }

  public void MenuShowed()
  {
    Analytics.Instance.LogEventCrossPromoShowed(promoType);
    HideFromPanel();
    ResetQuest();
  }

  public void OpenLink()
  {
    switch (promoType)
    {
      case PromoType.DownloadDA:
        // If the promoted app can be opened directly it is launched; otherwise the store link is
        // logged and opened.
        if (DeeplinksManager.Instance.CanOpenDeadahead)
        {
          DeeplinksManager.Instance.OpenDeadahead();
        }
        else
        {
          Analytics.Instance.LogEventOpenCrossPromoLink(promoType);
          string address = PlatformConstants.DownloadDA;
          UnityEngine.Application.OpenURL(address);
        }
        break;
      default:
        throw new Exception("CrossPromoQuest.OpenLink() unexpected PromoType: " + promoType);
    }
  }

  private bool IsEnoughStars(int stars)
  {
    return stars >= GetStarsNeeded();
  }

  private void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars)
  {
    bool oldEnough = IsEnoughStars(oldTotalStars);
    bool newEnough = IsEnoughStars(newTotalStars);
    // Fires only on the upward crossing: with a threshold of 30, a change from 29 to 31 fires,
    // while 31 to 35 or 35 to 20 does not.
    if (!oldEnough && newEnough)
    {
      NeedCheckForCreateButton();
    }
  }

  private void OnStaminaChanged(int oldValue, int staminaNow)
  {
    // Without a map controller, stamina changes raise nothing.
    if (MapController.Instance == null)
      return;

    if(staminaNow == 0 && !MapController.Instance.PreparingForBattleLoad)
    {
      NeedCheckForCreateButton();
    }
  }

  public bool IsNeedOnPanel()
  {
    // The order matters: a missing app link hides it outright, and having already appeared keeps
    // it shown regardless of cooldown, stars or stamina; only then are cooldown, stars and, for
    // DownloadDA, exhausted stamina required.
    bool noAppLink = promoType == PromoType.DownloadDA && !PlatformConstants.HaveValue(PlatformConstants.Keys.DownloadDA);
    if (noAppLink)
    {
      return false;
    }

    if (DidAppearOnQuestsPanel)
    {
      return true;
    }

    DateTime now = ConfigAndDateLoader.Instance.NTPBasedDate;
    if (now < cooldownEnd)
    {
      return false;
    }

    int totalStars = MissionsStorage.Instance.GetTotalEarnedStars();
    if (!IsEnoughStars(totalStars))
    {
      return false;
    }

    switch (promoType)
    {
      case PromoType.DownloadDA:
        if (StaminaManager.Instance.Stamina > 0)
        {
          return false;
        }
        break;
      default:
        break;
    }
    return true;
  }

  public string GetButtonText()
  {
    switch (promoType)
    {
      case PromoType.DownloadDA:
        return GetTextDA("Button");
      default:
        throw new Exception("Undefined promoType for GetButtonText: " + promoType);
    }
  }

  public string GetDescription()
  {
    switch (promoType)
    {
      case PromoType.DownloadDA:
        return GetTextDA("Descr");
      default:
        throw new Exception("Undefined promoType for GetDescription: " + promoType);
    }
  }

  public string GetTitle()
  {
    switch (promoType)
    {
      case PromoType.DownloadDA:
        return GetTextDA("Title");
      default:
        throw new Exception("Undefined promoType for GetTitle: " + promoType);
    }
  }

  private string GetTextDA(string type)
  {
    // The suffix follows whether the app can be opened, e.g. GetTitle asks for
    // gui.menu.crosspromo.DA.Title.Open or gui.menu.crosspromo.DA.Title.Download.
    string appAvaible = DeeplinksManager.Instance.CanOpenDeadahead ? ".Open" : ".Download";
    return LocalizationManager.Instance.Get("gui.menu.crosspromo.DA." + type + appAvaible);
  }

  public void Dispose()
  {
    MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
    StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
  }

}
