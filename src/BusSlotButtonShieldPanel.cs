/*
 * Shows a shield value string in a label, replacing its text.
 */
using UnityEngine;

public class BusSlotButtonShieldPanel : MonoBehaviour
{
    [SerializeField] private TextV2 label;

    public void UpdateValue(string shieldValue)
    {
        label.text = shieldValue;
    }
}
