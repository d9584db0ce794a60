/*
 * Turns a box trigger into a short-lived blast that damages units entering it. Init stores the
 * item type and damage, can resize the BoxCollider, starts a fixed-time timer that destroys the
 * object after explosionTime, and shows a debug marker at its position. Each unit entering the
 * trigger is attacked as melee with no dealer unit, and the attack is tagged with the stored item
 * type. When the attack reports success against a zombie, and the flag allows it, the
 * killed-by-barrel event is raised.
 */
using System.Collections;

using UnityEngine;

public class BoxColliderExplosion : MonoBehaviour
{
    [SerializeField]
    private float explosionTime;

    /// <summary>
    /// Damage stays 1 until Init sets it.
    /// </summary>
    private int damageValue = 1;
    private CreatureTemplate.CreatureType itemId;
    private BoxCollider explosionCollider;
    private bool raiseZombieKilledByBarrel;

    public void Init(
        CreatureTemplate.CreatureType itemId, int damage, Vector3? overrideColliderSize = null, bool raiseZombieKilledByBarrel = true)
    {
        this.itemId = itemId;
        this.explosionCollider = this.gameObject.GetComponent<BoxCollider>();
        this.damageValue = damage;

        if (overrideColliderSize.HasValue) {
            this.explosionCollider.size = overrideColliderSize.Value;
        }
        this.raiseZombieKilledByBarrel = raiseZombieKilledByBarrel;

        this.StartCoroutine(this.CoDestroy());

        BattleDebugEffects.Instance.ShowForDropArea(
            this.transform.position,
            GameController.Instance.EffectsParent,
            true,
            0,
            Color.green
        );
    }

    private IEnumerator CoDestroy()
    {
        var start = Time.fixedTime;
        // The loop ends on the first fixed step at or after start plus explosionTime; with 0.3 s
        // and a 0.02 s step that is about 15 steps.
        while (Time.fixedTime < start + this.explosionTime) {
            yield return WaitFor.FixedUpdate;
        }
        Destroy(this.gameObject);
    }

    private void OnTriggerEnter(Collider collider)
    {
        var unit = collider.GetComponentInParent<CommonBehaviour>();

        if (unit != null) {
            // The direction is +1 when the unit is right of the blast centre, otherwise -1.
            var direction = unit.XYZ.x > this.transform.position.x ? 1 : -1;

            // The dealer passed to DoAttack is null, so the item type is written into the attack
            // options to identify the source.
            System.Action<AttackOptions> beforeAttack = (AttackOptions o) => {
                o[AttackOption.DealerUnitId] = this.itemId;
            };

            var success = AttackManager.DoAttack(
                null, unit, this.damageValue, DamageType.Melee, direction, beforeAttack);
            if (success) {
                if (this.raiseZombieKilledByBarrel && UnitsManager.IsZombie(unit.CreatureType)) {
                    Events.Instance.RaiseZombieKilledByBarrel();
                }
            }
        }
    }
}
