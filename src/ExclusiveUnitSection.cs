/*
 * Sets up a UI section that, on Refresh, records the requested section type, applies that type's
 * button sprites from an Inspector-configured list, and fills its two labels with localized text.
 * Each call starts from the type and optional Options, looks up the matching sprite entry, then
 * branches per type to choose localization keys. Button clicks are forwarded through the
 * ButtonClicked event with the section itself as argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ExclusiveUnitSection : MonoBehaviour
{
    public enum SectionType
    {
        None,
        ShopBundle,
        Event,
    }

    public class Options
    {
        public bool AvailableByCoins { get; set; }
    }

    [Serializable]
    private class SectionToSprites
    {
        public SectionType Section => section;
        public SpriteState Sprites => sprites;

        [SerializeField] private SectionType section;
        [SerializeField] private SpriteState sprites;
    }

    [SerializeField] private Button button;
    [SerializeField] private TextV2 textExclusiveUnit;
    [SerializeField] private TextV2 textExclusiveSmall;
    [SerializeField] private List<SectionToSprites> sprites;

    /// <summary>
    /// The empty default handler lets Awake's listener invoke the event without a null check when
    /// nobody has subscribed.
    /// </summary>
    public event Action<ExclusiveUnitSection> ButtonClicked = _ => { };

    public SectionType CurrentSectionType { get; private set; }

    private void Awake()
    {
        button.onClick.AddListener(() => ButtonClicked(this));
    }

    public void Refresh(SectionType sectionType, Options options=null)
    {
        Debug.Log("ExclusiveUnitSection.Refresh 显示购买礼包");
        CurrentSectionType = sectionType;

        // A null argument acts like AvailableByCoins false, so ShopBundle picks the notHave key.
        if (options == null) options = new Options();

        // None and any other unlisted type throw here; None also throws at the default case even
        // if it has a sprite entry.
        var spritesForSection = sprites.FirstOrDefault(f => f.Section == sectionType);
        if (spritesForSection == null) throw new Exception("SectionToSprites not found for section: " + sectionType);

        // The highlighted sprite becomes the resting image, and SetNativeSize resizes the image to
        // that sprite's pixel size.
        button.image.sprite = spritesForSection.Sprites.highlightedSprite;
        button.image.SetNativeSize();
        button.spriteState = spritesForSection.Sprites;

        switch (sectionType)
        {
            case SectionType.ShopBundle:
                var textExclusiveSmallKey = options.AvailableByCoins ? "gui.menu.upgrade.SmallExclusiveDescr.coins.have" : "gui.menu.upgrade.SmallExclusiveDescr.coins.notHave";
                textExclusiveSmall.text = LocalizationManager.Instance.Get(textExclusiveSmallKey);
                textExclusiveUnit.text = LocalizationManager.Instance.Get("gui.menu.upgrade.exclusiveUnit");
                // Texts are assigned, but the button and both labels are then deactivated.
                button.gameObject.SetActive(false);
                textExclusiveSmall.gameObject.SetActive(false);
                textExclusiveUnit.gameObject.SetActive(false);
                break;

            case SectionType.Event:
                // Only the title depends on the Xmas check; the description key is the same either
                // way.
                if (WeeklyEventManager.Instance.ItsTimeToXmas())
                {
                    // 设置标题本地化文本
                    textExclusiveUnit.text = LocalizationManager.Instance.Get("gui.menu.upgrade.eventUnitTitleXmas");
                }
                else
                {
                    // 设置标题本地化文本
                    textExclusiveUnit.text = LocalizationManager.Instance.Get("gui.menu.upgrade.eventUnitTitle");
                }
                textExclusiveSmall.text = LocalizationManager.Instance.Get("gui.menu.upgrade.eventUnitDescr");
                button.gameObject.SetActive(false);
                textExclusiveSmall.gameObject.SetActive(false);
                textExclusiveUnit.gameObject.SetActive(false);
                break;

            default: throw new Exception("Unexpected section: " + sectionType);
        }
    }
}
