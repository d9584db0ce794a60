/*
 * Holds a page-element prefab and spawns it as a child for a page that matches the slot's side. A
 * slot set to Both accepts either page side. The flag is only exposed to other code.
 */
using UnityEngine;

public class ZombiepediaSlot : MonoBehaviour {

    public enum SpecialFlag {
        None,
        Scraper,
    }

    [SerializeField] private ZombiepediaPageElement element;
    [SerializeField] private ZombiepediaMenu.PageSideType sideType;
    [SerializeField] private SpecialFlag flag;

    public SpecialFlag Flag {
        get { return flag; }
    }

    public ZombiepediaMenu.PageSideType SideType {
        get { return sideType; }
    }

    public void InstantiateElement(ZombiepediaInitInfo info) {
        if (sideType != ZombiepediaMenu.PageSideType.Both && info.PageSide != sideType) {
            return;
        }

        // Passing false keeps the prefab's local position, rotation and scale relative to this
        // slot instead of its world transform.
        var clone = Instantiate(element);
        clone.transform.SetParent(transform, false);
        clone.Init(info);
    }
}
