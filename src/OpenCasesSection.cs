/*
 * Builds two case panels, Shop_Box1 on the left and LegBox on the right. It forwards each open
 * click with its box type and keeps at most one info balloon open across the panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OpenCasesSection : MonoBehaviour
{
    [SerializeField] private PrefabInstance leftCasePanelInstance;
    [SerializeField] private PrefabInstance rightCasePanelInstance;
    
    private List<CasePanel> panels = new List<CasePanel>();

    public Action<Shop.Box> ButtonOpenClicked { get; set; }

    private void Awake()
    {
        panels.Add(InitBoxPanel(leftCasePanelInstance, Shop.Box.Shop_Box1));
        panels.Add(InitBoxPanel(rightCasePanelInstance, Shop.Box.LegBox));
    }

    private CasePanel InitBoxPanel(PrefabInstance prefabInstance, Shop.Box boxType)
    {
        var panel = prefabInstance.GetInstance<CasePanel>();
        panel.Init(boxType);
        // The lambda captures boxType, so each panel reports its own box to ButtonOpenClicked.
        panel.ButtonOpenClicked = () => { ButtonOpenClicked(boxType); };
        panel.ToggleInfoClicked = OnToggleInfoClicked;
        return panel;
    }

    private void OnToggleInfoClicked(CasePanel panel)
    {
        // Closes the balloons on every other panel, leaving the one just opened.
        foreach (var saveBoxPanel in panels)
        {
            if (saveBoxPanel != panel)
            {
                saveBoxPanel.CloseAllBalloons();
            }
        }
    }

    public Image GetBoxImage(Shop.Box boxType)
    {
        // First throws InvalidOperationException for a box type with no panel, that is, any type
        // besides the two built in Awake.
        var panel = panels.First(p => p.BoxType == boxType);
        return panel.ImageBox;
    }

    public void CloseAllBalloons()
    {
        foreach (var panel in panels)
        {
            panel.CloseAllBalloons();
        }
    }
}
