/*
 * Spawns a small death explosion at the unit's position before the base death handling.
 */
using UnityEngine;

public class PrisonerBehaviour : ZombieBehaviour
{
    protected override void Die()
    {
        GameController.Instance.Explosions.SpawnSmallDeathExploson(XYZ);
        base.Die();
    }
}
