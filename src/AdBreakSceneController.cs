/*
 * Shows the ad break menu on Awake and loads the Map scene once that menu closes.
 */
using UnityEngine;

public class AdBreakSceneController : SceneController
{
    [SerializeField] AdBreakMenu adBreakMenu;

    public AdBreakSceneController()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        adBreakMenu.gameObject.SetActive(true);
        adBreakMenu.MenuClosed += OnAdBreakMenuClosed;
        adBreakMenu.ShowMenu();
    }

    void OnAdBreakMenuClosed()
    {
        SceneSwitcher.Instance.LoadScene("Map");
    }
}
