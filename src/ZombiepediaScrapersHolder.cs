using UnityEngine;

/// <summary>
/// The scraps pinned over the open zombiepedia book; Spawn fills each scraper slot once.
/// </summary>
public class ZombiepediaScrapersHolder : MonoBehaviour
{
    public void Spawn()
    {
        foreach (ZombiepediaSlot slot in GetComponentsInChildren<ZombiepediaSlot>(true))
        {
            if (slot.Flag != ZombiepediaSlot.SpecialFlag.Scraper)
            {
                continue;
            }
            // The info names the slot's own side, so every slot accepts it.
            var info = new ZombiepediaInitInfo { PageSide = slot.SideType };
            slot.InstantiateElement(info);
        }
    }
}
