/*
 * On Awake, hands the serialized background manager and camera to the scroller's Init, passing
 * false first.
 */
using UnityEngine;


public class MapEditorController : MonoBehaviour
{
    [SerializeField]
    private ScrollBattle scroller;

    [SerializeField]
    private BackgroundManager backgroundManager;

    [SerializeField]
    private Camera mainCamera;

    private void Awake()
    {
        this.scroller.Init(false, backgroundManager, mainCamera);
    }
}
