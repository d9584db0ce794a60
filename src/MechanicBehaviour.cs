/*
 * A mechanic human that spawns in a boosted special mode and drops back to normal after its first
 * completed melee attack. InitHuman starts the main coroutine itself, saves the unboosted stats
 * into defaultState, applies the boosts, and only then starts CoMain. While specialMode is true,
 * melee uses the special clip and every triggered hit spawns a dust burst ahead of the unit. When
 * the first non-loop melee attack ends with the unit alive, the saved stats come back and the
 * normal move clip returns.
 */
using System.Collections;
using UnityEngine;

public class MechanicBehaviour : HumanBehaviour
{
    UnitState defaultState;
    private bool specialMode = true;

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        // Must be set before base.InitHuman runs, because CoMain is started explicitly at the end,
        // after the stats are changed.
        DenyStartMainCoroutineOnInit = true;
        base.InitHuman(info);
        ClipMove = ClipData.HashMove2;
        defaultState = new UnitState();
        // The snapshot is taken before ChangeStatsOnSpawn so that Restore in
        // CoPerformNonLoopMeleeAttack returns the unit to its unboosted values.
        defaultState.Save(this);
        ChangeStatsOnSpawn();
        base.StartCoroutine(CoMain());
    }

    private void ChangeStatsOnSpawn()
    {
        Creature.Aggression = 100;
        Creature.Agility = 100;
        // Example: a default speed of 10 becomes 12, melee damage of 20 becomes 60, and a crit
        // chance of 1 makes every hit critical.
        Creature.Speed.SetCustomSpeed(Creature.Speed.DefaultSpeed * 1.2f);
        Creature.MeleeDamage.Value *= 3;
        Creature.MeleeDamage.CritChance = 1f;
        Targeter.MeleeZoneX = 30f;
        Targeter.MeleeZoneZ = 20f;
        HaveResistForFreezeDebuff = true;
        UnitMover.EnableFireZoneTracker = false;
    }

    protected override int GetMeleeClip()
    {
        return specialMode ? ClipData.HashMeleeSpecial : base.GetMeleeClip();
    }

    protected override IEnumerator CoPerformNonLoopMeleeAttack()
    {
        yield return base.CoPerformNonLoopMeleeAttack();
        // The mode ends only after the attack completes with the unit still alive, so a mechanic
        // killed mid-attack keeps the boosted state.
        if (!IsDead)
        {
            if (specialMode)
            {
                specialMode = false;
                ClipMove = ClipData.HashMove;
                defaultState.Restore(this);
                UnitMover.EnableFireZoneTracker = true;
                GameController.Instance.CorpseManager.SpawnDecal(CreatureType, CorpseManager.Decal.AfterMelee, XYZ, Targeter.MoveDirectionX, (Sprite)null);
            }
        }
    }

    protected override void OnMeleeAttackTriggered()
    {
        base.OnMeleeAttackTriggered();
        if (specialMode)
        {
            // Effects are placed 30 units along the facing direction; for example, X 100 with
            // MoveDirectionX -1 gives X 70.
            Vector3 shift = new Vector3(Targeter.MoveDirectionX * 30, 0, 0);
            Vector3 position = XYZ + shift;
            Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, position, Quaternion.identity);
            if (Target != null && Target.Type != UnitType.Base)
            {
                GameController.Instance.Explosions.SpawnSmallDeathExploson(position);
            }
        }
    }
}
