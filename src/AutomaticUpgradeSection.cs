using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The section of a unit's card for units that upgrade by themselves (through the bus): its
/// button leads the player on.
/// </summary>
public class AutomaticUpgradeSection : MonoBehaviour
{
    [SerializeField] private Button button;

    public event Action ButtonClicked = () => { };

    private void Awake()
    {
        if (button != null)
        {
            button.onClick.AddListener(() => ButtonClicked());
        }
    }
}
