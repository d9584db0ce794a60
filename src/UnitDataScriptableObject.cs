/*
 * Defines an asset describing one unit. It holds the creature type, the animator controllers, the
 * prefabs, and the sprites for death, after death, after spawn and after melee. All values are set
 * in the inspector and exposed through read-only properties. The lists are returned as the stored
 * instances, so changes made by callers change the asset's data.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds a Quarantine/Unit entry to the asset Create menu; new assets are named h_newunit by
/// default.
/// </summary>
[CreateAssetMenu(fileName = "h_newunit", menuName = "Quarantine/Unit")]
public class UnitDataScriptableObject : ScriptableObject {
	[SerializeField]
	private CreatureTemplate.CreatureType unitType;

	[SerializeField]
	private RuntimeAnimatorController animator;

	[SerializeField]
	private Sprite spriteDeath;

	[SerializeField]
	private Sprite spriteAfterDeath;

	[SerializeField]
	private Sprite spriteAfterSpawn;

	[SerializeField]
	private Sprite spriteAfterMelee;

	[SerializeField]
	private List<RuntimeAnimatorController> animators;

	[SerializeField]
	private List<GameObject> prefabs;

	[SerializeField]
	private List<Sprite> spritesAfterSpawn;

	public CreatureTemplate.CreatureType UnitType {
		get {
			return unitType;
		}
	}

	public RuntimeAnimatorController Animator {
		get {
			return animator;
		}
	}

	public Sprite SpriteDeath {
		get {
			return spriteDeath;
		}
	}

	public Sprite SpriteAfterDeath {
		get {
			return spriteAfterDeath;
		}
	}

	public Sprite SpriteAfterSpawn {
		get {
			return spriteAfterSpawn;
		}
	}

	public Sprite SpriteAfterMelee {
		get {
			return spriteAfterMelee;
		}
	}

	public List<RuntimeAnimatorController> Animators {
		get {
			return animators;
		}
	}

	public List<GameObject> Prefabs {
		get {
			return prefabs;
		}
	}

	public List<Sprite> SpritesAfterSpawn {
		get {
			return spritesAfterSpawn;
		}
	}
}
