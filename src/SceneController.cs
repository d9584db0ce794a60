/*
 * Exposes the camera, HUD canvas, menu manager and input module assigned in the Unity inspector as
 * read-only properties, and on Awake registers itself with Game.Instance so other code reaches
 * them through the game singleton.
 */
using UnityEngine;
using PRILEVIO.Extensions;
using PRILEVIO.EventSystems;

public class SceneController : MonoBehaviour
{
    [SerializeField]
    private Camera mainCamera;

    [SerializeField]
    private Canvas canvasHUD;

    [SerializeField]
    private MenuManager menuManager;

    [SerializeField]
    private MyStandaloneInputModule inputModule;

    public Camera MainCamera
    {
        get { return mainCamera; }
    }

    public Canvas CanvasHUD
    {
        get { return canvasHUD; }
    }

    public MenuManager MenuManager
    {
        get { return menuManager; }
    }

    public MyStandaloneInputModule InputModule
    {
        get { return inputModule; }
    }

    /// <summary>
    /// Virtual so subclasses can extend it; each Awake overwrites the registered controller.
    /// </summary>
    protected virtual void Awake()
    {
        Game.Instance.SceneController = this;
    }

    protected virtual void OnDestroy()
    {
    }
}
