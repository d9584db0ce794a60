/*
 * Turns a zombie into a summoner. With the chance given by SpecialActionProbability, it plays a
 * special clip instead of resting, and that clip spawns children. Attacks are replaced by this
 * rest-or-summon choice. CoSpawnChildren resets eventsCounter and then plays the clip. Each
 * animation event calls AnimationEvent, which triggers a spawn on a zone that is created once and
 * then follows the unit.
 */
using System.Collections;
using UnityEngine;

public class NecromancerBehaviour : ZombieBehaviour
{
    /// <summary>
    /// Created on the first spawn and then reused. It is parented to the unit, so it moves with it.
    /// </summary>
    AoeObject spawnZone;
    int clipSpecial;
    /// <summary>
    /// Counts the animation events within a single play of the special clip.
    /// </summary>
    int eventsCounter;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();
        clipSpecial = ClipSpecial;

        BattleUnit.SetShieldEffects(true);
    }

    protected override IEnumerator CoRest()
    {
        // Random.Range over ints gives 0 to 99. A probability of 30 therefore turns about 30 in
        // 100 rests into summons.
        if (Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
        {
            yield return CoSpawnChildren();
        }
        else
        {
            yield return base.CoRest();
        }
    }

    protected override IEnumerator CoAttack()
    {
        yield return CoRest();
    }

    protected override void Die()
    {
        // Clears the glow in case death comes between the first and third events, while the glow
        // is still on.
        ToggleSpecialGlow(false);

        base.Die();
    }

    void AnimationEvent()
    {
        eventsCounter++;
        // Events after the third do nothing. The glow stays on from the first spawn to the third.
        switch (eventsCounter)
        {
            case 1:
                SpawnOneChild();
                ToggleSpecialGlow(true);

                Dust();
                break;
            case 2:
                SpawnOneChild();
                break;
            case 3:
                SpawnOneChild();
                ToggleSpecialGlow(false);
                break;
        }
    }

    void Dust()
    {
        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.SimpleDust, XYZ);
    }

    protected override IEnumerator CoMain()
    {
        if (!IsDead)
        {
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
            Randomizer.UpdateVisualBonusEffect();
        }

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            if (NeedWalk())
            {
                yield return CoWalk();

                // Once a walk cycle ends outside the battlefield, the unit is destroyed and the
                // main loop stops.
                if (IsAwayFromBattlefield())
                {
                    Destroy();
                    break;
                }
            }
            else
            {
                yield return CoRest();
            }
        }
    }

    protected override IEnumerator CoWalk() // Looped animation
    {
        BattleUnit.PlayClip(ClipMove);

        // Moves at least one fixed step. A call lasts one play of the move clip, and CoMain loops
        // to walk again.
        do
        {
            if (IsDead) yield break;

            UnitMover.MoveForward();
            yield return WaitFor.FixedUpdate;
        }
        while (!BattleUnit.IsClipEnded);
    }

    protected override bool NeedWalk()
    {
        // While the battle is running, the unit stops walking once it reaches the enemy base.
        if (GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress && IsEnemyBaseReached)
        {
            return false;
        }

        return base.NeedWalk();
    }

    void SpawnOneChild()
    {
        if (BattleUnit == null) return;

        if (spawnZone == null)
        {
            var zonePos = XYZ;
            spawnZone = GameController.Instance.AoeTemplates.Spawn(Aoe.Template.NecromancerZone, zonePos);
            spawnZone.transform.SetParent(BattleUnit.transform, true);
        }

        spawnZone.RaiseEvent(Aoe.Event.Spawn);
    }

    private IEnumerator CoSpawnChildren()
    {
        eventsCounter = 0;
        yield return CoPlayClipOnce(clipSpecial, AnimationEvent);
    }
}
