/*
 * Starts repeating fire damage on each unit the first time it enters the area; later re-entries
 * add nothing.
 */
using System;

public class AoeEffect_igniter : AoeEffectEvents {
    private CreatureTemplate.CreatureType creature;

    public AoeEffect_igniter(CreatureTemplate.CreatureType creature) {
        this.creature = creature;
    }

    protected override void OnTargetAppeared(AoeObject aoe, ICommonBehaviour unit, bool firstTime) {
        base.OnTargetAppeared(aoe, unit, firstTime);
        if (!firstTime) {
            return;
        }
        TimeSpan interval;
        // Without options, a unit takes 1 damage every second, credited to the creature type
        // passed to the constructor.
        Options.TryGetOption(Aoe.EffectOption.Interval, out interval, TimeSpan.FromSeconds(1), true);
        int damage;
        Options.TryGetOption(Aoe.EffectOption.Damage, out damage, 1, true);
        GameController.Instance.FireManager.MakeRepeatDamage(unit, interval, damage, null, creature);
    }
}
