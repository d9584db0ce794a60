/*
 * Keeps a per-creature photo offset list, editable in the inspector or through UpdateOffset, and
 * answers lookups with a fixed default for creatures not in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZombiepediaFotoOffsets : MonoBehaviour
{
	[Serializable]
	public class Relation
	{
		[SerializeField]
		private CreatureTemplate.CreatureType creature;

		[SerializeField]
		private Vector2 offset;

		public CreatureTemplate.CreatureType Creature
		{
			get
			{
				return creature;
			}
			set
			{
				creature = value;
			}
		}

		public Vector2 Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}
	}

	private static readonly Vector2 DefaultOffset = new Vector2(-30f, -110f);

	[SerializeField]
	private List<Relation> offsets;

	/// <summary>
	/// Changes the first entry for the creature in place or appends a new one, so repeated calls
	/// add no duplicates; creatures that are not zombiepedia units throw instead.
	/// </summary>
	public void UpdateOffset(CreatureTemplate.CreatureType creature, Vector2 offset)
	{
		if (!ZombiepediaManager.IsZombiepediaUnit(creature))
		{
			throw new InvalidOperationException("Not zombiepedia unit trying to update in offsets!");
		}
		Relation relation = offsets.FirstOrDefault((Relation c) => c.Creature == creature);
		if (relation == null)
		{
			relation = new Relation();
			offsets.Add(relation);
		}
		relation.Creature = creature;
		relation.Offset = offset;
	}

	public Vector2 GetOffset(CreatureTemplate.CreatureType creature)
	{
		// Linear search where the first match wins; creatures not in the list get (-30, -110).
		Relation relation = offsets.FirstOrDefault((Relation c) => c.Creature == creature);
		if (relation == null)
		{
			return DefaultOffset;
		}
		return relation.Offset;
	}
}
