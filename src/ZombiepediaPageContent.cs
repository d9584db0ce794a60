using UnityEngine;

/// <summary>
/// What a zombiepedia page shows: a prefab per content type whose slots each hold one page element
/// (photo, description, ...). Init fills every slot from the page's info.
/// </summary>
public class ZombiepediaPageContent : MonoBehaviour
{
    public enum ContentType
    {
        None,
        Common,
        Unit,
        Unknown,
        BossPage,
        FirstPage,
        LastPage,
        Shaded
    }

    /// <summary>
    /// Scraper slots are filled only with withScrapers; the book's own scrapers holder fills them
    /// otherwise.
    /// </summary>
    public void Init(ZombiepediaInitInfo info, bool withScrapers)
    {
        foreach (ZombiepediaSlot slot in GetComponentsInChildren<ZombiepediaSlot>(true))
        {
            if (slot.Flag == ZombiepediaSlot.SpecialFlag.Scraper && !withScrapers)
            {
                continue;
            }
            slot.InstantiateElement(info);
        }
    }
}
