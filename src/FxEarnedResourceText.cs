/*
 * Shows a "+N" label with an icon and text color picked by ResourceType, floats it up 35 local
 * units over crackLifeTime milliseconds, then fades the canvas group over hidingLifeTime
 * milliseconds and destroys itself. ResourceType and ResourceCount must be set before Start runs.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxEarnedResourceText : MonoBehaviour
{
    [SerializeField] private TextV2 text;
    [SerializeField] private Image icon;
    [SerializeField] private SpriteHolder spriteHolder;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private int crackLifeTime = 5000;
    [SerializeField] private int hidingLifeTime = 2000;
    public BattleLoot.InBattleItemType ResourceType { get; set; }
    public int ResourceCount { get; set; }


    void Start()
    {
        // A type not listed here leaves the icon sprite and text color as they were, but the count
        // text and motion still run.
        switch (ResourceType)
        {
            case BattleLoot.InBattleItemType.Coins:
                icon.sprite = spriteHolder.GetSprite("award_coins");
                text.color = new Color(1.0f, 1.0f, 0.4f, 1.0f);
                break;
            case BattleLoot.InBattleItemType.Fuel:
                icon.sprite = spriteHolder.GetSprite("award_fuel");
                text.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                break;
            case BattleLoot.InBattleItemType.Water:
                icon.sprite = spriteHolder.GetSprite("award_water");
                // Water and Rage reuse the active battle button colors, keyed by the matching
                // WaterManager resource.
                text.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Water];
                break;
            case BattleLoot.InBattleItemType.Rage:
                icon.sprite = spriteHolder.GetSprite("award_rage");
                text.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
                break;
            case BattleLoot.InBattleItemType.XmasBox:
                icon.sprite = spriteHolder.GetSprite("award_xmas");
                text.color = new Color32(255, 255, 255, 255);
                break;
        }

        // ResourceCount 12 gives "+ 12".
        text.text = "+ " + ResourceCount;

        transform.DOLocalMoveY(transform.localPosition.y + 35, crackLifeTime / 1000f).OnComplete(OnCompleteMove);
    }

    /// <summary>
    /// Called when the upward move finishes; with the default 2000 the fade lasts 2 seconds before
    /// the object is destroyed.
    /// </summary>
    private void OnCompleteMove()
    {
        canvasGroup.DOFade(0, hidingLifeTime / 1000f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
