using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a saved game view.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class SaveView : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private Image imgArrowUp;
    [SerializeField]
    private TextV2 textSaveWarn;

    [Header("Missions Unlocked")]
    [SerializeField]
    private TextV2 textMissions;
    private String stringMissions;

    [Header("Units Unlocked")]
    [SerializeField]
    private TextV2 textUnits;
    private String stringUnits;

    [Header("Player Rank")]
    [SerializeField]
    private Image gainedBg;
    [SerializeField]
    private TextV2 textRankVal;

    [Header("Stars")]
    [SerializeField]
    private TextV2 textStarsVal;

    [Header("Coins")]
    [SerializeField]
    private TextV2 textCoinsVal;

    private bool isStyleEnabled;

    /// <summary>
    /// Enumeration representing the type of save.
    /// </summary>
    public enum Type
    {
        Local,
        Remote
    }

    /// <summary>
    /// Gets or sets whether the toggle is on.
    /// </summary>
    public bool IsOn
    {
        get { return this.toggle.isOn; }
        set { this.toggle.isOn = value; }
    }

    /// <summary>
    /// Gets the onValueChanged event of the toggle.
    /// </summary>
    public Toggle.ToggleEvent OnValueChanged
    {
        get { return this.toggle.onValueChanged; }
    }

    /// <summary>
    /// Called when the object is initialized.
    /// </summary>
    private void Awake()
    {
        this.isStyleEnabled = false;
        // The listener runs on every toggle change, so checking a view removes its grey style and
        // unchecking restores it.
        this.toggle.onValueChanged.AddListener(this.SetDisableStyle);
    }

    /// <summary>
    /// Initializes the saved game view.
    /// </summary>
    /// <param name="group">The toggle group to which the toggle belongs.</param>
    public void Init(ToggleGroup group)
    {
        this.LoadLocalization();
        this.toggle.group = group;
        this.SetDisableStyle(this.toggle.isOn);
    }

    /// <summary>
    /// Loads localization strings.
    /// </summary>
    private void LoadLocalization()
    {
        this.textSaveWarn.text = LocalizationManager.Instance.Get("gui.conflictmenu.warning");
        this.stringMissions = LocalizationManager.Instance.Get("gui.conflictmenu.missions");
        this.stringUnits = LocalizationManager.Instance.Get("gui.conflictmenu.units");
    }

    /// <summary>
    /// Sets the disable style for the view.
    /// </summary>
    /// <param name="toggle">Determines whether to apply toggle style or not.</param>
    public void SetDisableStyle(bool toggle)
    {
        // Only acts when the requested state differs, so repeated calls do not regrey children or
        // toggle the warning again.
        if (this.isStyleEnabled != !toggle)
        {
            this.isStyleEnabled = !toggle;

            foreach (Transform t in this.transform)
            {
                // The warning text is excluded from greyscale and is instead shown exactly while
                // the view is greyed.
                if (t.gameObject != this.textSaveWarn.gameObject)
                {
                    Disabler.SetUIElementGrayscale(t, this.isStyleEnabled);
                }
            }

            this.textSaveWarn.gameObject.SetActive(this.isStyleEnabled);
        }
    }

    /// <summary>
    /// Loads the data for the save view.
    /// </summary>
    /// <param name="type">Type of data, local or remote.</param>
    /// <param name="data">The data to load.</param>
    public void LoadData(Type type, SaveData data)
    {
        // The arrow marks the local save only.
        this.imgArrowUp.enabled = type == Type.Local;

        this.textCoinsVal.text = FxMoneyFormatter.FormatMoney(data.Coins, false);
        this.textRankVal.text = data.PlayerLevel.ToString();
        // RankPercent feeds fillAmount directly, so it is expected in 0..1.
        this.gainedBg.fillAmount = data.RankPercent;
        this.textStarsVal.text = data.Stars.ToString();
        // The localized strings are format patterns taking the count as their first argument.
        this.textMissions.text = String.Format(this.stringMissions, data.Missions.ToString());
        this.textUnits.text = String.Format(this.stringUnits, data.Units.ToString());
    }
}
