/*
 * Holds a unit's vision radius and the kinds it attacks first; IsEnemyBaseAttacker is true when
 * any of those kinds is a base according to UnitsManager.
 */
using System.Collections.Generic;
using System.Linq;

public class UnitTargetingInfo
{
	/// <summary>
	/// Every user of Empty gets this one instance and its list, so any change to that list is seen
	/// by all of them.
	/// </summary>
	private static readonly UnitTargetingInfo empty = new UnitTargetingInfo(0, new List<CreatureTemplate.CreatureType>());

	public UnitTargetingInfo(int visRadius, List<CreatureTemplate.CreatureType> priorityTargets)
	{
		VisRadius = visRadius;
		PriorityTargets = priorityTargets;
	}

	public static UnitTargetingInfo Empty
	{
		get {
			return UnitTargetingInfo.empty;
		}
	}

   public List<CreatureTemplate.CreatureType> PriorityTargets
   {
      get;
      set;
   }

	public int VisRadius { get; private set; }

	public bool IsEnemyBaseAttacker
	{
		get {
			return PriorityTargets.Any(ct => UnitsManager.IsBase(ct));
		}
	}
}
