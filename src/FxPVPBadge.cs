/*
 * Fills a PvP unit badge with a team-specific icon and the unit's level.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FxPVPBadge : MonoBehaviour
{
	[SerializeField] private Image icon;
	[SerializeField] private TextV2 level;
	[SerializeField] private SpriteHolder icons;
	[SerializeField] private CanvasGroup commonGroup;

	public void Init(CreatureTemplate.CreatureType creatureType, UnitTeam team)
	{
		commonGroup.alpha = 1f;
		// The sprite name is "PVP_" followed by the team enum's name.
		icon.sprite = icons.GetSprite("PVP_" + team);
		
		var realLevel = 0;
		if (team == UnitTeam.Left)
			realLevel = UnitUpgradeManager.Instance.GetRecord(creatureType).CurrentRank;
		else
		{
			var battleNumber = GameController.Settings.PVPSettings.CurrentBattleNumber;
			var deck = GameController.Settings.PVPSettings.CurrentEnemy.Deck;
			// Enemy levels come from the first matching deck entry; First throws if the creature
			// type is absent from the deck.
			realLevel = deck.First(x => x.CreatureType == creatureType).UnitLevel;
		}
		level.text = realLevel.ToString();
	}
}
