/*
 * When the unit dies it is marked disintegrated and a blood explosion is spawned. Each
 * death-animation event spawns a damage explosion whose strength grows 1, 2, 3, and any event
 * after the third only logs an error.
 */
using UnityEngine;

public class YellowFatBehaviour : ZombieBehaviour, IPoisonExplosionApplyer
{
    /// <summary>
    /// Strength for the next explosion, raised after each spawn.
    /// </summary>
    private int expStrength = 1;

    public int PoisonDamage => 4;

    protected override void Die()
    {
        MarkDisintegrated();
        base.Die();
        GameController.Instance.Explosions.SpawnBloodExplosion(XYZ);
    }

    protected override void OnDieAnimEvent()
    {
        if (expStrength > 3)
        {
            Debug.LogErrorFormat("ExpStrength > {0}; Strength: {1}", 3, expStrength);
            return;
        }

        SpawnExplosion(expStrength);
        expStrength++;
    }

    private void SpawnExplosion(int expStrength)
    {
        var damageExplosion = Instantiate(GameController.Instance.Explosions.DamageExplosion);
        damageExplosion.transform.position = this.XYZ;

        // The template melee damage is passed as the third value of the explosion info.
        int image = Creature.Template.MeleeDamage.Value;
        damageExplosion.InitUnitExplosion(new DamageExplosion.ExplosionInfo(
            expStrength,
            this,
            image)
        );
    }
    
}
