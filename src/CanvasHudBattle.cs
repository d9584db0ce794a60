/*
 * Exposes the battle HUD's panel groups and widgets to other code. On Awake it moves the top-left
 * and bottom groups inward by the screen's safe-area insets, then hides the bottom group in PvP
 * mode. The driver menu is created lazily through its PrefabInstance on first access and cached
 * afterwards.
 */
using UnityEngine;

public class CanvasHudBattle : MonoBehaviour
{
    public CanvasGroup TopLeftPanels => this.topLeftPanels;

    public CanvasGroup BottomPanels => this.bottomPanels;

    public UnitsPanel UnitsPanel => this.unitsPanel;
    
    public Stripes Stripes => this.stripes;

    public Arrow TutorialArrowHireUnit => this.tutorialArrowHireUnit;

    public CanvasGroup BuffPanelHolder => this.buffPanelHolder;

    /// <summary>
    /// The ?? reuses the cached menu, so GetInstance is called only while no menu has been stored
    /// yet.
    /// </summary>
    public DriverMenu DriverMenu => driverMenu ?? (driverMenu = driverMenuInstance.GetInstance<DriverMenu>());


    [SerializeField]
    private CanvasGroup topLeftPanels;

    [SerializeField]
    private CanvasGroup bottomPanels;

    [SerializeField]
    private UnitsPanel unitsPanel;

    [SerializeField]
    private Stripes stripes;

    [SerializeField]
    private Arrow tutorialArrowHireUnit;

    [SerializeField]
    private CanvasGroup buffPanelHolder;

    [SerializeField]
    private PrefabInstance driverMenuInstance;
    private DriverMenu driverMenu;

    private void Awake()
    {
        // Hack for smokes cutting
        int offsetRight = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Left);
        // Adds the left-edge inset to the current local x, so a zero inset leaves the panels in
        // place.
        this.topLeftPanels.transform.SetLocalX(this.topLeftPanels.transform.localPosition.x + offsetRight);

        // Hack for smokes cutting
        int offsetBottom = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Bottom);
        // Raises the bottom panels by the bottom inset in the same way.
        this.bottomPanels.transform.SetLocalY(this.bottomPanels.transform.localPosition.y + offsetBottom);
        
        this.bottomPanels.gameObject.SetActive(GameController.Settings.Mode != GameController.Mode.PvP);
    }
}
