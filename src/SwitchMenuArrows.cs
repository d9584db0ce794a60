/*
 * Places the left and right menu-switch arrows once at Start. With auto-positioning, or on WSA,
 * each arrow is centred in the gap between the menu background's edge and the HUD canvas edge.
 * Otherwise each arrow keeps its authored anchored position and is moved inward by that side's
 * safe-area inset.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SwitchMenuArrows : MonoBehaviour
{
    [SerializeField] private RectTransform menuBackround = null;
    [SerializeField] private RectTransform leftArrow = null;
    [SerializeField] private RectTransform rightArrow = null;
    [SerializeField] private bool autoPositionArrows = true;

    private void Start()
    {
        InitArrowsPosition();
    }

    private void InitArrowsPosition()
    {
        if (autoPositionArrows || Utils.Platform.IsWSA)
        {
            RectTransform canvasTransform = MapController.Instance.CanvasHUD.transform as RectTransform;
            float canvasHalfWidth = canvasTransform.sizeDelta.x / 2f;
            float menuHalfWidth = menuBackround.sizeDelta.x / 2f;
            // The arrow sits halfway between the menu edge and the canvas edge, e.g. canvas 1000
            // and menu 600 give 300 + (500 - 300) / 2 = 400, so the arrows land at x = -400 and x
            // = 400.
            float arrowOffsetX = menuHalfWidth + ((canvasHalfWidth - menuHalfWidth) / 2f);
        
            leftArrow.localPosition = new Vector3(-arrowOffsetX, 0f, 0f);
            rightArrow.localPosition = new Vector3(arrowOffsetX, 0f, 0f);
        }
        else
        {
            // Insets are added on the left and subtracted on the right, so both arrows move toward
            // the centre and out of notched or rounded screen areas.
            int safeLeft = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Left);
            int safeRight = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Right);
            
            leftArrow.SetAnchoredPosX(leftArrow.anchoredPosition.x + safeLeft);
            rightArrow.SetAnchoredPosX(rightArrow.anchoredPosition.x - safeRight);
        }
    }
}
