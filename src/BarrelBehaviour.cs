/*
 * A destructible barrel unit. Awake sizes it from its box collider. Init builds its creature
 * instance and hit points from the battle item upgrade data, registers it and starts its
 * after-init animation. Attacked subtracts resisted damage and calls Die once hit points are
 * empty. Die plays the death clip and sets DeadComplete as the animation event, so Destroy only
 * runs when the clip fires that event. Subclasses change the creature type, the after-init clip
 * and an optional event that runs on it.
 */
using UnityEngine;

public class BarrelBehaviour : CommonBaseBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private AnimationEventHandler animationHandler;

    private BoxCollider boxCollider;

    private bool isDeathAnimationStarts;

    public override CreatureTemplate.CreatureType CreatureType {
        get { return CreatureTemplate.CreatureType.item_barrel; }
    }

    protected Animator Animator {
        get { return animator; }
    }

    protected AnimationEventHandler AnimationHandler {
        get { return animationHandler; }
    }

    protected string AnimationDeath {
        get { return CreatureType + "_death"; }
    }

    protected virtual string AnimationAfterInit {
        get { return CreatureType + "_idle"; }
    }

    protected virtual AnimationEventHandler.AnimationEventDelegate AnimationAfterInitEvent {
        get { return null; }
    }

    public bool IsMissionObject { get; set; }
    public bool IsBuffObject { get; set; }

    protected override void Awake() {
        base.Awake();
        boxCollider = GetComponent<BoxCollider>();
        // Width is half the collider's x size (size.x 40 gives 20), while Depth is a fixed 19
        // whatever the collider says.
        Width = boxCollider.size.x / 2;
        Depth = 19;
    }

    public override void Init(UnitTeam team) {
        base.Init(team);

        Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(CreatureType),
            UnitUpgradeManager.Instance.GetBonusBattle(CreatureType), false);
        if (Creature == null) {
            throw new UnityException(CreatureType + " barrel failed to init");
        }

        int hp = 0;
        var battleItemManager = BattleItemUpgradeManager.Instance;
        var hpType = BattleItemUpgradeManager.UpgradeType.HitPoints;
        // Mission objects ask for hit points with an explicit third argument of 0, while other
        // barrels use the call without it.
        if (IsMissionObject) {
            hp = (int) battleItemManager.GetParameterValue(CreatureType, hpType, 0);
        } else {
            hp = (int) battleItemManager.GetParameterValue(CreatureType, hpType);
        }

        HealthPoints = new HealthPoints(hp, 0);
        HealthBar.Init(HealthPoints, false, false);

        //Hack: чтоб юниты могли цеплять, например, взрывные бочки, не только врагов, но и друзей
        Type = UnitType.Support;

        GameController.Instance.UnitRegister.RegisterUnit(this);

        // The clip name is the enum name plus a suffix, so a plain barrel plays
        // "item_barrel_idle".
        animator.Play(AnimationAfterInit);
        // The base class returns null here, so a plain barrel leaves the handler's existing event
        // alone, and only subclasses that supply a delegate replace it.
        if (AnimationAfterInitEvent != null) {
            AnimationHandler.AnimationEvent = AnimationAfterInitEvent;
        }
    }

    private void OnDisable() {
        // The guard skips unregistering when no GameController instance exists.
        if (GameController.Instance != null) {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
        }
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options) {
        // A dead barrel ignores further hits and reports no kill.
        if (IsDead) {
            return false;
        }

        var resistedDmg = ApplyResistToDamage(dealer, dmgType, damage);
        // Fully resisted hits skip the subtraction, blink and damage text, which is drawn 10 units
        // below the barrel; the shield is bypassed only if the attacker sets DamagePastShield.
        if (resistedDmg > 0) {
            HealthPoints.Subtract(resistedDmg, options.TryGet(AttackOption.DamagePastShield, false));
            DoBlinkOnHit();
            SpawnDamageTextOnHit(transform.position + new Vector3(0, -10, 0), resistedDmg);
        }

        // The base class is told about the resisted amount, even when it is zero.
        base.Attacked(dealer, resistedDmg, dmgType, dmgDirX, options);

        // A hit that empties hit points plays the explosion sound instead of the hit sound and
        // returns true as the kill.
        if (HealthPoints.IsEmpty) {
            Die();
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.BarrelExplosion(); });
            return true;
        } else {
            // The hit sound plays unless the attack sets PlaySound to false.
            if (options.TryGet(AttackOption.PlaySound, true)) {
                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.BarrelHit(); });
            }
        }

        return false;
    }

    public virtual void Die() {
        animator.Play(AnimationDeath);
        // Destruction is deferred to the death clip's event, and the collider is turned off so the
        // dying barrel takes no more collisions in the meantime.
        animationHandler.AnimationEvent = DeadComplete;
        if (boxCollider != null) {
            boxCollider.enabled = false;
        }

        GameController.Instance.UnitRegister.UnregisterUnit(this);
    }

    public override void Destroy() {
        MarkDisintegrated();

        RaiseDied();
        // The animation event is cleared before the base Destroy, so a late event cannot call
        // DeadComplete and run Destroy a second time.
        animationHandler.AnimationEvent = null;
        base.Destroy();
    }

    protected void DeadComplete() {
        Destroy();
    }
}
