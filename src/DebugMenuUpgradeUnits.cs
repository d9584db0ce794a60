/*
 * A debug window that lists a row for each available unit, with a shared bonus counter and an
 * upgrade-all button. Awake clears the scroll content, then instantiates and initializes one row
 * per unit and keeps them for upgrade-all. Bonus is static, so it outlives the window, and every
 * row reads it when upgrading.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DebugMenuUpgradeUnits : MonoBehaviour
{

    [SerializeField]
    private DebugMenuUnitsPanel panelPrefab;

    [SerializeField]
    private ScrollRect scroll;

    [SerializeField]
    private TextV2 bonus;

    [SerializeField]
    private Button buttonClose;

    [SerializeField]
    private Button button0;

    [SerializeField]
    private Button buttinAdd1;

    [SerializeField]
    private Button buttinAdd2;

    [SerializeField]
    private Button buttinAdd3;

    [SerializeField]
    private Button upgradeAll;

    private List<DebugMenuUnitsPanel> panels = new List<DebugMenuUnitsPanel>();

    public static int Bonus
    {
        get;
        private set;
    }

    // Use this for initialization
    private void Awake()
    {
        // Walks children backwards and destroys each, clearing whatever the content held before
        // rows are added.
        for (int i = scroll.content.childCount - 1; i >= 0; i--)
        {
            Destroy(scroll.content.GetChild(i).gameObject);
        }
        foreach (var unit in UnitsManager.Instance.AvailableUnits)
        {
            var panel = Instantiate(panelPrefab, scroll.content, false);
            panel.Init(unit);
            panels.Add(panel);
        }
        UpdateBonusText();
        // Closing destroys the whole window, rows included, but Bonus keeps its value.
        buttonClose.onClick.AddListener(() => Destroy(gameObject));
        button0.onClick.AddListener(()=>PerformAdd(0));
        buttinAdd1.onClick.AddListener(() => PerformAdd(1));
        buttinAdd2.onClick.AddListener(() => PerformAdd(2));
        buttinAdd3.onClick.AddListener(() => PerformAdd(3));
        upgradeAll.onClick.AddListener(OnUpgradeAllClick);
    }

    private void OnUpgradeAllClick()
    {
        // Each row applies its own person or item rule and refreshes its label.
        foreach (var panel in panels)
        {
            panel.Upgrade();
        }
    }

    void PerformAdd(int v)
    {
        // 0 resets the bonus and other values add to it, e.g. Bonus 1 then +2 gives 3.
        if (v == 0)
        {
              Bonus = 0;
        }
        else
        {
             Bonus += v;
        }
        UpdateBonusText();
    }

    void UpdateBonusText()
    {
        bonus.text = "Bonus: "+Bonus;
    }
}
