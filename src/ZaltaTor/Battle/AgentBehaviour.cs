/*
 * Sets up a ranged human and, unless its visual type is already h_agent002, spawns an h_agent002
 * unit ten units lower on x and z.
 */
namespace ZaltaTor.Battle {
	using UnityEngine;

	public class AgentBehaviour : HumanRangeBehaviour {
		public override void InitHuman(Spawner.SpawnInfo info) {
			base.InitHuman(info);

			if (info.VisualType != CreatureTemplate.CreatureType.h_agent002) {
				info.Spawner.SpawnUnit(CreatureTemplate.CreatureType.h_agent002, XYZ.x - 10, XYZ.z - 10, info.SpawnLookDirectionX, info.OverrideColor,
					info.ResurrectFrom, info.ResurrectCounter, info.FromStartWave, info.FromFinalWave, info.Bonus);
			}
		}
	}
}
