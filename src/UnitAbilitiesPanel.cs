/*
 * Rebuilds one button per ability of a given unit and relays close requests between those buttons
 * and the owner: a button's request is raised again as RequestCloseBalloons, and CloseBalloons
 * closes the balloon of every current button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitAbilitiesPanel : MonoBehaviour
{
    [SerializeField] UnitAbilityButton buttonPrefab;

    List<UnitAbilityButton> buttons = new List<UnitAbilityButton>();

    public event Action RequestCloseBalloons = () => { };

    public void Refresh(CreatureTemplate.CreatureType unitId)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            // Unity's Destroy takes effect at the end of the frame, so childCount doesn't shrink
            // during the loop, and every child, button or not, is removed.
            Destroy(transform.GetChild(i).gameObject);
        }

        var unitAbilities =
            UnitAbilitiesManager.Instance.GetAbilitiesForUnit(UnitsManager.Instance.GetCreature(unitId));
        var abilities = unitAbilities.ToList();

        // The old buttons were destroyed above, so the list is rebuilt to hold only the new ones.
        buttons.Clear();
        foreach (var a in abilities)
        {
            var b = Instantiate(buttonPrefab, transform, false);
            b.Setup(a);
            b.RequestCloseBalloons += RaiseRequstCloseBalloons;

            buttons.Add(b);
        }
    }

    void RaiseRequstCloseBalloons()
    {
        RequestCloseBalloons();
    }

    public void CloseBalloons()
    {
        foreach (var button in buttons)
        {
            button.CloseBalloonInfoMessage();
        }
    }
}
