/*
 * Pool of PutItemPanel objects that, before handing a panel back to the base pool, resets the
 * colors of currency-mode panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class PutItemPanelPool : ObjectPool<PutItemPanel>
{
    public override void ReturnObject(PutItemPanel t)
    {
        // Only currency-mode panels get their panel and icon backgrounds set back to the common
        // colors; others pass through unchanged.
        if (t.ItemObject.Mode == PutItemPanel.CollectableItemsWrapper.WrapperMode.Currency)
        {
            Image panel = t.gameObject.GetComponent<Image>();
            panel.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.CommonPanelBG];
            t.ItemIconBackground.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.CommonIconBG];
        }
        
        base.ReturnObject(t);
    }
}
