using UnityEngine;

/// <summary>
/// The badge with a unit's upgrade level on its button; it hides while the unit has no level yet.
/// </summary>
public class UnitLevelIcon : MonoBehaviour
{
    [SerializeField] private TextV2 levelText;

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        var record = UnitUpgradeManager.Instance.GetRecord(unitId);
        int level = record != null ? record.CurrentRank : 0;
        gameObject.SetActive(level > 0);
        if (level > 0 && levelText != null)
        {
            levelText.text = level.ToString();
        }
    }
}
