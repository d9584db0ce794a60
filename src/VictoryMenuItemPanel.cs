/*
 * Shows one reward on the victory screen as an icon and count. Pressing it opens a shared
 * PutItemPanelOne above the panel, and releasing hides it. Four Init overloads set the icon for an
 * item, a pack, a car part or a paint, and each goes through CommonInit to store the panel and
 * count.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class VictoryMenuItemPanel : MonoBehaviour
{
    [FormerlySerializedAs("_imageItem")] [SerializeField]
    private Image imageItem;
    [FormerlySerializedAs("_textCount")] [SerializeField]
    private TextV2 textCount;
    [SerializeField]
    private PressableButton buttonToPress;

    [SerializeField]
    private Sprite iconCase;

    [SerializeField]
    private float putItemMenuMarginBottom;

    private PutItemPanelOne putItemPanel;
    private CollectableItem colItem;
    private int itemCount;

    private void Start()
    {
        // Press and release handlers are attached in Start, after any Init call made on the same
        // frame.
        buttonToPress.Pressed += OnPress;
        buttonToPress.Released += OnRelease;
    }
    
    public void Init(SpriteHolder spriteHolderItems, PutItemPanelOne putItemMenu, CollectableItem item, int count)
    {
        CommonInit(putItemMenu, count);
        colItem = item;
        imageItem.sprite = spriteHolderItems.GetSprite(item.Id);
    }

    public void Init(SpriteHolder spriteHolderItems, string packName, int count)
    {
        // Passes the stored panel field back in, so it stays null unless an item Init ran earlier;
        // with null, OnPress and OnRelease return early.
        CommonInit(putItemPanel, count);
        imageItem.sprite = iconCase;
        RectTransform rt = (RectTransform) imageItem.transform;
        // Sizes the image to the case sprite's pixel size and lowers it by half that height.
        rt.sizeDelta = new Vector2(iconCase.rect.width, iconCase.rect.height);
        rt.localPosition -= new Vector3(0, iconCase.rect.height / 2, 0);
    }

    public void Init(SpriteHolder spriteHolderCarParts, CarPartId carPart, int count)
    {
        CommonInit(putItemPanel, count);
        imageItem.sprite = spriteHolderCarParts.GetSprite(carPart.ToString());
    }

    public void Init(SpriteHolder spriteHolderPaints, PaintManager.Paint paint)
    {
        CommonInit(putItemPanel,1);
        imageItem.sprite = spriteHolderPaints.GetSprite(PaintManager.SpriteName(paint));
    }

    private void CommonInit(PutItemPanelOne putItemPanel, int count)
    {
        this.putItemPanel = putItemPanel;
        itemCount = count;
        
        // The count label is visible only for counts above 1, though its text is always set.
        textCount.gameObject.SetActive(count > 1);
        textCount.text = count.ToString();
    }
    
    private void OnPress()
    {
        if (putItemPanel == null)
        {
            return;
        }

        putItemPanel.gameObject.SetActive(true);

        RectTransform rt = (RectTransform) transform;
        // Offsets the popup from the panel's position by half the rect width and up by
        // putItemMenuMarginBottom; for example, position (100, 40) with width 80 and margin 20
        // gives (140, 60).
        float x = rt.position.x + rt.rect.width / 2;
        float y = rt.position.y + putItemMenuMarginBottom;
        
        putItemPanel.ShowPanel(colItem, itemCount, new Vector3(x, y, rt.position.z));
    }

    private void OnRelease()
    {
        if (putItemPanel == null)
        {
            return;
        }
        
        // Hides the shared panel on release.
        putItemPanel.HidePanel();
    }
}
