/*
 * On death, hides the unit, runs the base death handling, and leaves a blood explosion. It then
 * spawns three rotten zombies 0.2 seconds apart, each preceded by a damage explosion at the death
 * point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PutridBehaviour : ZombieBehaviour
{
    const int ChildsSpawnOnDie = 3;

    static readonly Vector3 SpawnAreaHalfSize = new Vector3(35f, 0f, 25f);

    protected override void Die()
    {
        MarkDisintegrated();
        BattleUnit.ColorController.InstantHide();

        base.Die();

        // Runs on GameController rather than this unit, so the spawn sequence is not tied to the
        // dying unit.
        GameController.Instance.StartCoroutine(SpawnChildsOnDie());
        GameController.Instance.Explosions.SpawnBloodExplosion(XYZ);
    }

    IEnumerator SpawnChildsOnDie()
    {
        var spawnedChildren = new List<CommonBehaviour>();

        for (int i = 0; i < ChildsSpawnOnDie; i++)
        {
            DamageExplosion explosion = UnityEngine.Object.Instantiate(GameController.Instance.Explosions.DamageExplosion);
            explosion.transform.position = XYZ;

            var info = new DamageExplosion.ExplosionInfo(i + 1, this, Creature.Template.MeleeDamage.Value);
            // Children spawned earlier in this sequence are not hit by the later explosions.
            info.IgnoreTargets = spawnedChildren;

            explosion.InitUnitExplosion(info);

            spawnedChildren.Add(SpawnOne());

            yield return new WaitForSeconds(0.2f);
        }
    }

    CommonUnitBehaviour SpawnOne()
    {
        // A random point in a 70 by 50 box centred on the death point. An x of 100 gives a value
        // from 65 to 135, and the point is then clamped to the road.
        float randX = Random.Range(XYZ.x - SpawnAreaHalfSize.x, XYZ.x + SpawnAreaHalfSize.x);
        float randZ = Random.Range(XYZ.z - SpawnAreaHalfSize.z, XYZ.z + SpawnAreaHalfSize.z);

        var coords = ZombieSpawner.ClampToRoadXZ(randX, randZ);

        GameController.Instance.Explosions.SpawnSmallDeathExploson(coords);

        // The child is spawned facing its team's direction, with the putrid type passed as the
        // last argument.
        return GameController.Instance.ZombieSpawner.SpawnUnit(CreatureTemplate.CreatureType.z_rotten,
                                                               coords.x, coords.z,
                                                               Spawner.TeamToDir(Team),
                                                               Colors.DefaultUnitColor,
                                                               CreatureTemplate.CreatureType.z_putrid);
    }
}
