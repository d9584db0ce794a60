/*
 * Upgrade slot for a collectable item that also records an essence id and a slot index. It can be
 * locked or unlocked and can show one tutorial balloon. InitCollectableItemSlot must set the
 * balloon holder before ShowUpgradeTutorialBalloon spawns a balloon there.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CollectableItemSlot : UpgradeItemSlot<CollectableItem>
{
    public object EssenceId { get; private set; }
    public int SlotIndex { get; private set; }

    private Transform balloonHolder;
    private BalloonMessage tutorialUpgradeMessage;

    /// <summary>
    /// Locking hides the close icon and enables Replacer. Unlock reverses both, so each call sets
    /// the slot's whole locked look along with the Locked flag.
    /// </summary>
    public void Lock()
    {
        CloseIcon.gameObject.SetActive(false);
        Replacer.enabled = true;
        Locked = true;
    }

    public void Unlock()
    {
        CloseIcon.gameObject.SetActive(true);
        Replacer.enabled = false;
        Locked = false;
    }

    public void InitCollectableItemSlot(SpriteHolder spriteHolderItems, object essenceId, int slotIndex, Transform balloonHolder)
    {
        EssenceId = essenceId;
        SlotIndex = slotIndex;
        this.balloonHolder = balloonHolder;

        Init(spriteHolderItems);
    }

    protected override string GetSpriteName()
    {
        return Item.Id;
    }

    public void ShowUpgradeTutorialBalloon()
    {
        // Only one balloon is tracked at a time, so a second call logs a warning and keeps the
        // existing one.
        if (tutorialUpgradeMessage != null)
        {
            Debug.LogWarning("Trying to show tutorial balloon while balloon already exists", this);
            return;
        }
        var manager = MapController.Instance.BalloonMsgManager;
        var txt = LocalizationManager.Instance.Get("gui.balloon.upgradetutorial.btn.slot");
        tutorialUpgradeMessage = manager.SpawnBalloon(
            txt, balloonHolder, Corners.CornerType.Bottom,
            showCloseBtn: true, disappearTimeInSec: 3.0f,
            headingAnimation: false, worldSpace: false);
    }

    public void HideUpgradeTutorialBalloon()
    {
        if (tutorialUpgradeMessage == null)
        {
            return;
        }
        // Clearing the reference after Close lets the balloon be shown again later.
        tutorialUpgradeMessage.Close();
        tutorialUpgradeMessage = null;
    }
}
