/*
 * One entry of the battle deck pop-up: a non-clickable unit icon plus a level label built from a
 * localized prefix.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleDeckMenuUnit : MonoBehaviour
{
	[SerializeField]
	private TextV2 levelText;

	[SerializeField]
	private PrefabInstance prefabInstanceUnitButton;

	private UnitButton unitButton;

	private string levelTextPrefix = string.Empty;

	private void Awake()
	{
		// Disabling the Button leaves the icon purely visual.
		GetUnitButton().GetComponent<Button>().enabled = false;
		levelTextPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.battleDeckUnitLevelPrefix");
	}

	public void Init(CreatureTemplate.CreatureType creatureType, int level)
	{
		GetUnitButton().Init(creatureType, UnitButton.ButtonType.Simple, UnitButton.BackgroundType.Light, null, false);
		levelText.text = string.Format("{0} {1}", levelTextPrefix, level);
	}

	private UnitButton GetUnitButton()
	{
		// Fetches the UnitButton on first use and caches it, so Awake and Init share one instance.
		return unitButton ?? (unitButton = prefabInstanceUnitButton.GetInstance<UnitButton>());
	}
}
