/*
 * Shows a cell reward icon. The sprite is looked up by the reward enum's name, and the reward is
 * grouped as items, case or fuel to pick the rect layout index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Valdavio;

public class RewardIcon : MonoBehaviour {
    #region Nested types

    /// <summary>
    /// Member order sets the indices passed to RectParamsIndex: Items 0, Case 1, Fuel 2.
    /// </summary>
    private enum Type {
		Items,
		Case,
		Fuel
	}
    
    #endregion

    #region Private serialized fields

    [SerializeField]
    private Image image;

    [SerializeField]
    private RectTransformChanger transformChanger;
    
    [SerializeField]
    private SpriteHolder spriteHolder;
    
    #endregion
    
    #region Interface

    public void Set (Cell.VisualCellReward rewardType) {

        image.sprite = spriteHolder.GetSprite(rewardType.ToString());
                
        // Reward values not listed here keep the previous layout index.
        switch (rewardType)
        {
            case Cell.VisualCellReward.OneItem:
            case Cell.VisualCellReward.TwoItems:
            case Cell.VisualCellReward.ThreeItems:

                transformChanger.RectParamsIndex = (int) Type.Items;
                
                break;
            case Cell.VisualCellReward.Case:
                transformChanger.RectParamsIndex = (int) Type.Case;
                
                break;
            case Cell.VisualCellReward.Fuel:
                transformChanger.RectParamsIndex = (int) Type.Fuel;
                
                break; 
        }
    }
    
    #endregion
}
