/*
 * Runs a sphere trigger that attacks units entering it during a short life. InitUnitExplosion
 * derives damage and radius from a strength tier and destroys the object after 0.1 s.
 * InitLightingExplosion uses fixed fire damage and radius for a given time. Either one must run
 * after Awake, which caches the SphereCollider. OnTriggerEnter skips bases, listed targets and the
 * ignored team. It attacks everything else and adds repeat poison damage when the dealer carries
 * poison.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class DamageExplosion : MonoBehaviour
{
    /// <summary>
    /// Matches the highest tier handled by the strength switch.
    /// </summary>
    public const int MaxUnitExplosionStrength = 3;

    private const int LightingDmg = 300;
    private const int LightingExpRadius = 50;

    private CommonBehaviour dealer;
    private SphereCollider coll;
    private DamageType damageType;
    private int dmg;
    private List<CommonBehaviour> ignoreTargets;
    /// <summary>
    /// Null means no team is filtered out.
    /// </summary>
    private UnitTeam? ignoreTeam;

    private void Awake()
    {
        coll = GetComponent<SphereCollider>();
    }

    public class ExplosionInfo
    {
        public ExplosionInfo(int strength, CommonUnitBehaviour dealer, int damageValue)
        {
            Strength = strength;
            Dealer = dealer;
            DamageValue = damageValue;
        }

        public int Strength { get; set; }
        public CommonUnitBehaviour Dealer { get; set; }
        public int DamageValue { get; set; }
        public List<CommonBehaviour> IgnoreTargets { get; set; }
        public UnitTeam? IgnoreTeam { get; set; }
    }

    public void InitUnitExplosion(ExplosionInfo info)
    {
        damageType = DamageType.Explosion;
        dealer = info.Dealer;
        ignoreTargets = info.IgnoreTargets;
        ignoreTeam = info.IgnoreTeam;

        float damageMultiplier = 0f;
        // Higher strength trades damage for reach: 1 gives double damage at radius 20, 2 gives
        // normal damage at 40, and 3 gives half damage at 100; any other value throws.
        switch (info.Strength) {
            case 1:
                damageMultiplier = 2;
                coll.radius = 20;
                break;
            case 2:
                damageMultiplier = 1;
                coll.radius = 40;
                break;
            case 3:
                damageMultiplier = 0.5f;
                coll.radius = 100;
                break;
            default:
                throw new System.InvalidOperationException(
                    "DamageExplosion unexpected strength: " + info.Strength +
                    "; dealer: " + info.Dealer.CreatureType);
        }

        // For example, damage 75 at strength 3 becomes 37.5, which rounds to 38.
        this.dmg = Mathf.RoundToInt(info.DamageValue * damageMultiplier);
        Destroy(gameObject, 0.1f);
    }

    public void InitLightingExplosion(CommonBehaviour dealer, float explosionTime)
    {
        this.dealer = dealer;
        damageType = DamageType.Fire;
        this.dmg = DamageExplosion.LightingDmg;
        coll.radius = LightingExpRadius;

        Destroy(gameObject, explosionTime);
    }

    private void OnTriggerEnter(Collider collider)
    {
        CommonBehaviour target = collider.GetComponentInParent<CommonBehaviour>();

        if (target == null) {
            return;
        }

        if (target.Type == UnitType.Base) {
            return;
        }

        if (ignoreTargets != null && ignoreTargets.Contains(target)) {
            return;
        }

        if (ignoreTeam != null && ignoreTeam.Value == target.Team) {
            return;
        }

        // The direction is +1 when the target is right of the centre, otherwise -1.
        var dir = target.XYZ.x > transform.position.x ? 1 : -1;
        AttackManager.DoAttack(dealer, target, dmg, damageType, dir, null);

        // Poison is applied only after the attack and only when the dealer implements
        // IPoisonExplosionApplyer; a null dealer skips it.
        IPoisonExplosionApplyer poisonDealer = dealer as IPoisonExplosionApplyer;
        if (poisonDealer != null) {
            GameController.Instance.PoisonManager.MakeRepeatDamage(target, poisonDealer.PoisonDamage);
        }
    }
}
