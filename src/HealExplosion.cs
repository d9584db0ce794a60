/*
 * Runs a capsule trigger that heals units of one team. Awake reads the medkit heal amount from the
 * upgrade manager and sizes the collider. Explode can replace that amount for a level, plays the
 * medkit sound and waits for the next animation event to call the callback. Units entering the
 * trigger are healed if they are on teamForHealing and are not bandits.
 */
using System;

using UnityEngine;

public class HealExplosion : MonoBehaviour
{
    public const float ColliderRadius = 20f;
    public const float ColliderLength = 130f;

    [SerializeField]
    private AnimationEventHandler eventHandler;

    private int healValue = 1;
    private Action onExploded;
    /// <summary>
    /// Holds the enum's default value until SetTeamForHealing is called, which should happen before
    /// units enter the trigger.
    /// </summary>
    private UnitTeam teamForHealing;

    private void Awake()
    {
        healValue = (int)BattleItemUpgradeManager.Instance.GetParameterValue(
            CreatureTemplate.CreatureType.item_medkit, BattleItemUpgradeManager.UpgradeType.medkit_hpLimit);
        var capsuleCollider = GetComponent<CapsuleCollider>();
        capsuleCollider.radius = ColliderRadius;
        capsuleCollider.height = ColliderLength;
        // The centre is raised by the radius, 20 units, along the collider's local y.
        capsuleCollider.center = new Vector3(0f, ColliderRadius, 0f);
    }

    public void Explode(Action onExploded, int levelHealValue = 0)
    {
        this.onExploded = onExploded;

        // Zero or a negative level keeps the amount read in Awake.
        if (levelHealValue > 0) {
            this.healValue = (int)BattleItemUpgradeManager.Instance.GetParameterValue(
                CreatureTemplate.CreatureType.item_medkit,
                BattleItemUpgradeManager.UpgradeType.medkit_hpLimit,
                levelHealValue);
        }

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.UseMedkit());
        // The handler unsubscribes itself on the first event, so each Explode triggers the
        // callback at most once.
        this.eventHandler.AnimationEvent += this.OnAnimationExplosionFinish;
    }

    public void SetTeamForHealing(UnitTeam team)
    {
        teamForHealing = team;
    }

    private void OnAnimationExplosionFinish()
    {
        this.eventHandler.AnimationEvent -= this.OnAnimationExplosionFinish;

        if (onExploded != null) {
            onExploded();
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        CommonBehaviour unit = collider.GetComponentInParent<CommonBehaviour>();
        if (unit != null && !UnitsManager.IsBandit(unit.CreatureType) && unit.Team == teamForHealing) {
            // A unit whose colliders enter the trigger more than once is healed on each entry.
            unit.Heal(healValue);
        }
    }
}
