/*
 * Shows an earned-item icon that floats up 36 local units over crackLifeTime, then fades its
 * canvas group over hidingLifeTime and destroys itself. ItemName and ItemCount must be set before
 * Start, because Start resolves the sprite and count text from them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxEarnedItem : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private SpriteHolder itemsHolder;
    [SerializeField] private SpriteHolder carPartsHolder;
    [SerializeField] private SpriteHolder paintHolder;
    [SerializeField] private SpriteHolder awardHolder;
    [SerializeField] private TextV2 amountText;
    [SerializeField] private CanvasGroup canvasGroup;
    /// <summary>
    /// Both lifetimes are in milliseconds and are divided by 1000f when used, so 5000 becomes a 5
    /// second move.
    /// </summary>
    [SerializeField] private int crackLifeTime = 5000;
    [SerializeField] private int hidingLifeTime = 2000;
    public string ItemName { get; set; }
    public int ItemCount { get; set; }
    
    public int CrackLifeTime
    {
        get { return crackLifeTime; }
        set { crackLifeTime = value; }
    }

    public int HidingLifeTime
    {
        get { return hidingLifeTime; }
        set { hidingLifeTime = value; }
    }


    void Start()
    {   
        SetIcon();
        // Runs after SetIcon so the image takes the size of the resolved sprite.
        icon.SetNativeSize();

        transform.DOLocalMoveY(transform.localPosition.y + 36, crackLifeTime / 1000f).OnComplete(OnCompleteMove);
    }

    /// <summary>
    /// Checks the holders in order (items, car parts, paint, award) and stops at the first match,
    /// so a name in several holders uses the earliest. Only the award lookup prefixes the key and
    /// shows the count: ItemName "gems" with ItemCount 3 looks up "award_gems" and shows "+ 3".
    /// </summary>
    private void SetIcon()
    {
        Sprite sprite;

        if (itemsHolder.TryGetSprite(ItemName, out sprite))
        {
            icon.sprite = sprite;
            return;
        }
        if (carPartsHolder.TryGetSprite(ItemName, out sprite))
        {
            icon.sprite = sprite;
            return;
        }
        if (paintHolder.TryGetSprite(ItemName, out sprite))
        {
            icon.sprite = sprite;
            return;
        }
        if (awardHolder.TryGetSprite(string.Format("award_{0}", ItemName), out sprite))
        {
            amountText.gameObject.SetActive(true);
            amountText.text = string.Format("+ {0}", ItemCount.ToString());
            icon.sprite = sprite;
            return;
        }

        // With no match the icon keeps whatever sprite it already had.
        Debug.LogError("Sprite not found for earned item: " + ItemName, this);
    }

    private void OnCompleteMove()
    {
        canvasGroup.DOFade(0, hidingLifeTime / 1000f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
