using UnityEngine;

/// <summary>
/// The cost plate of a unit: its amount, with the water or the rage icon by the resource it costs.
/// </summary>
public class CostMana : MonoBehaviour
{
    [SerializeField] private TextV2 costText = null;
    [SerializeField] private GameObject waterIcon = null;
    [SerializeField] private GameObject rageIcon = null;

    public void Init(CreatureTemplate.CostInfo cost)
    {
        if (costText != null)
        {
            costText.text = cost.Amount.ToString();
        }

        bool isWater = cost.Resource == WaterManager.Resource.Water;
        if (waterIcon != null)
        {
            waterIcon.SetActive(isWater);
        }
        if (rageIcon != null)
        {
            rageIcon.SetActive(!isWater);
        }
    }
}
