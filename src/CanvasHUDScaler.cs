/*
 * Keeps the canvas scale factor equal to the HUD zoom from ScreenUtils: it is applied once on
 * wake-up and again whenever the game raises its screen-resizing event.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasHUDScaler : MonoBehaviour
{
    private void Awake()
    {
        ApplyHUDScale();
        Game.Instance.ScreenResizing += ApplyHUDScale;
    }

    private void OnDestroy()
    {
        Game.Instance.ScreenResizing -= ApplyHUDScale;
    }

    private void ApplyHUDScale()
    {
        CanvasScaler canvasScaler = GetComponent<CanvasScaler>();
        int scale = ScreenUtils.GetZoomForHUD();
        canvasScaler.scaleFactor = scale;
    }
}
