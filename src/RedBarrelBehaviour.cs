/*
 * An explosive barrel that the player can set off. Clicking its button during Battle makes the
 * barrel attack itself for its full hit points plus shield with DamagePastShield set, which kills
 * it in one hit. Its Die replaces the base version: it plays the death clip from the start, spawns
 * the explosion AoE at its position (the zero-level template for mission objects), unregisters,
 * and emits its creature's noise level when a noise emitter is set. Unlike the base Die, it leaves
 * the collider enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class RedBarrelBehaviour : BarrelBehaviour, NoiseManager.INoiseEntity
{
    private const int ExplosionZ = 200;

    [SerializeField] private Button barrelButton;

    public NoiseManager.NoiseEmitter NoiseEmitter { get; set; }

    public override CreatureTemplate.CreatureType CreatureType {
        get { return CreatureTemplate.CreatureType.item_red_barrel; }
    }

    public override void Init(UnitTeam team) {
        base.Init(team);
        barrelButton.onClick.AddListener(OnBarrelButtonClicked);
    }

    private void OnBarrelButtonClicked() {
        // Clicks outside the Battle state are ignored.
        if (GameController.Instance.BattleState != BattleState.Battle) {
            return;
        }

        // The damage is hit points plus shield, with DamagePastShield set, so the hit always
        // empties the barrel; the barrel is both dealer and target, and -1 is passed as the
        // direction.
        AttackManager.DoAttack(this, this, HealthPoints.Current + HealthPoints.ShieldCurrent, DamageType.Melee, -1, o =>
        {
            o[AttackOption.DamagePastShield] = true;
        });
    }

    public override void Die() {
        Animator.Play(AnimationDeath, 0, 0f);
        AnimationHandler.AnimationEvent = DeadComplete;

        if (IsMissionObject) {
            GameController.Instance.AoeTemplates.Spawn(Aoe.Template.RedBarrelExplosionZeroLvl, XYZ);
        } else {
            GameController.Instance.AoeTemplates.Spawn(Aoe.Template.RedBarrelExplosion, XYZ);
        }

        GameController.Instance.UnitRegister.UnregisterUnit(this);

        if (NoiseEmitter != null) {
            CreatureTemplate creature = UnitsManager.Instance.GetCreature(CreatureType);
            NoiseEmitter.EmitNoise(creature.Noise);
        }
    }
}
