/*
 * Sets a shop section's localized title and divider for its type. Boxes shows the divider, Gold
 * hides it and shrinks the section, and any other value throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopMenuSection : MonoBehaviour
{
    [SerializeField] private LayoutGroup groupPanels;
    [SerializeField] private TextV2 topTitle;
    [SerializeField] private Image imageDividerTable;
    
    public LayoutGroup GroupPanels
    {
        get { return groupPanels; }
    }

    public void Init(SectionType sectionType)
    {
        string titleTerm;

        switch (sectionType)
        {
            case SectionType.Boxes:
                titleTerm = "shop.section.title.Cases";
                imageDividerTable.gameObject.SetActive(true);
                break;
            case SectionType.Gold:
                titleTerm = "gui.menu.shop.goldPanelTitle";
                imageDividerTable.gameObject.SetActive(false);
                // Subtracts from the current height, so each Init with Gold takes another 23 units
                // off; two calls remove 46.
                GetComponent<LayoutElement>().preferredHeight -= 23f;
                break;
            default:
                throw new System.Exception();
        }

        topTitle.text = LocalizationManager.Instance.Get(titleTerm);
    }

    public enum SectionType
    {
        Boxes,
        Gold
    }
}
