/*
 * Sizes the attached camera orthographically from screen height and battle zoom, also in edit
 * mode.
 */
using UnityEngine;


[ExecuteInEditMode]
public class MapEditorCameraScaler : MonoBehaviour
{
    void Start()
    {
        var cam = GetComponent<Camera>();
        cam.orthographicSize = Screen.height / (2f * ScreenUtils.GetZoomForBattleCamera());
    }
}
