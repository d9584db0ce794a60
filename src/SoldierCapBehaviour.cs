/*
 * A ranged soldier that, instead of waiting after a target change, may shout and play a special
 * clip that makes every other teammate elite. CheckIfSpecialIsAvailable rolls
 * SpecialActionProbability and requires at least one living human other than itself that has no
 * current bonus. SpecialEvent then gives the Elite bonus to all other humans on the team and
 * refreshes their visuals.
 */
using System.Collections;
using UnityEngine;
using System.Linq;

public class SoldierCapBehaviour : HumanRangeBehaviour
{
    private int clipSpecial;

    protected override int ClipSpecial
    {
        get { return clipSpecial == 0 ? clipSpecial = base.ClipSpecial : clipSpecial; }
    }

    protected override IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle)
    {
        return CheckIfSpecialIsAvailable() ? CoSpecial() : base.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
    }

    private bool CheckIfSpecialIsAvailable()
    {
        if (Creature.Template.SpecialActionProbability > 0 && ClipSpecial == 0)
        {
            throw new System.Exception("Special clip is missing for unit " + CreatureType);
        }
        // The ClipSpecial check matters only when the probability is 0 or less, because the throw
        // above covers every other case.
        bool doSpecial = ClipSpecial != 0 && Random.Range(0, 100) < Creature.Template.SpecialActionProbability;
        if (!doSpecial)
        {
            return false;
        }

        var units = GameController.Instance.UnitRegister.GetUnits(Team);
        return units.Any(u => IsHumanCanBeBuffed(u));
    }

    private bool IsHumanCanBeBuffed(ICommonBehaviour behaviour)
    {
        CommonHumanBehaviour humanBehaviour = behaviour as CommonHumanBehaviour;
        if (humanBehaviour == null || humanBehaviour.IsDead || humanBehaviour == this)
        {
            return false;
        }
        // Only humans with no bonus count, so the special is skipped once every teammate already
        // has one.
        return humanBehaviour.Randomizer.CurrentBonus == UnitRandomizer.Bonus.None;
    }

    private IEnumerator CoSpecial()
    {
        // The balloon appears as soon as the special is chosen, before the clip plays.
        SpawnBalloon(UnitReplics.ReplicType.SoldierCapSpecial, true);
        return CoPlayClipOnce(ClipSpecial, SpecialEvent);
    }

    private void SpecialEvent()
    {
        var units = GameController.Instance.UnitRegister.GetUnits(Team);
        foreach (var unit in units)
        {
            CommonHumanBehaviour humanBehaviour = unit as CommonHumanBehaviour;
            if (humanBehaviour != null && humanBehaviour != this)
            {
                humanBehaviour.Randomizer.ChangeCurrentBonus(UnitRandomizer.Bonus.Elite);
                humanBehaviour.Randomizer.UpdateVisualBonusEffect();
            }
        }
    }
}
