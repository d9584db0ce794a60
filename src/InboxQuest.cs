/// <summary>
/// Mirrors the Facebook request inbox as a special quest: an empty inbox resets it, new items mark
/// it new, and every change is re-raised through InboxChanged until Dispose unsubscribes.
/// </summary>
public class InboxQuest : SpecialQuest, System.IDisposable {
  public InboxQuest() {
    FacebookManager.FbRequests.InboxChanged += OnInboxChanged;
  }

  public event FbRequests.InboxChangedDelegate InboxChanged = delegate {};

  private void OnInboxChanged(bool hasInboxItems, bool hasNewItems) {
    if (!hasInboxItems) {
      ResetQuest();
    } else if (hasNewItems) {
      IsNew = true;
    }
    InboxChanged(hasInboxItems, hasNewItems);
  }

  public void Dispose() {
    FacebookManager.FbRequests.InboxChanged -= OnInboxChanged;
  }

}
