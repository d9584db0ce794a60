/*
 * Keeps the panels that subclasses register through AddPanel and pushes the battle deck button
 * flag to every registered panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeeklyEventMenuPanelsControllerBase : MonoBehaviour
{
    List<WeeklyEventPanel> panels = new List<WeeklyEventPanel>();
    protected List<WeeklyEventPanel> Panels { get { return panels; } }
    private bool isShowBattleDeckButtonEnabled = true;
    public bool IsShowBattleDeckButtonEnabled
    {
        get { return isShowBattleDeckButtonEnabled; }
        set
        {
            isShowBattleDeckButtonEnabled = value;
            foreach (var panel in panels)
            {
                panel.IsShowBattleDeckButtonEnabled = value;
            }
        }
    }
    protected virtual void Awake()
    {
    }
    protected void AddPanel(WeeklyEventPanel panel)
    {
        // Copies the current flag, so panels added after the setter ran still match it.
        panel.IsShowBattleDeckButtonEnabled = isShowBattleDeckButtonEnabled;
        panels.Add(panel);
    }
}
