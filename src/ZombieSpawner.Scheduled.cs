using System.Collections;
using UnityEngine;

public partial class ZombieSpawner
{
    /// <summary>
    /// Where the next scheduled unit appears (x and z; y is ignored).
    /// </summary>
    public Vector3 NextPosition { get; set; }

    /// <summary>
    /// The card of the next scheduled unit; a delay card spawns nothing.
    /// </summary>
    public DeckItem Type { get; set; }

    /// <summary>
    /// Spawns the creature of Type at NextPosition on the next fixed step, facing this spawner's
    /// way. Both are read now, so they may be set again for the next unit at once.
    /// </summary>
    public void ScheduleSpawn()
    {
        if (Type == null || Type.Type != DeckItem.ItemType.Creature)
        {
            return;
        }

        StartCoroutine(CoScheduledSpawn(Type.CreatureType, NextPosition));
    }

    private IEnumerator CoScheduledSpawn(CreatureTemplate.CreatureType type, Vector3 position)
    {
        yield return WaitFor.FixedUpdate;
        var pos = ClampToRoadXZ(position.x, position.z);
        RequestSpawn(type, pos.x, pos.z, TeamToDir(Team), Colors.DefaultUnitColor);
    }
}
