/*
 * On death, the unit is hidden at once and an alien death explosion is spawned before the base
 * death handling.
 */
using UnityEngine;

public class PreAlienBehaviour : ZombieBehaviour
{

    protected override void Die()
    {
        MarkDisintegrated();
        BattleUnit.ColorController.InstantHide();

        GameController.Instance.Explosions.SpawnAlienDeathExplosion(XYZ);

        base.Die();
    }
}
