/*
 * Deals one hit to each CommonBehaviour unit inside the area the first time its targets are
 * computed; later target refreshes do nothing. The damage, the damage type and the ignored unit
 * types come from the effect's options, with Melee, 0 and an empty list as defaults.
 */
using System;
using System.Linq;

public class AoeEffect_damageOnce : AoeEffectEvents {
    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime) {
        base.OnTargetsUpdated(aoe, firstTime);

        if (!firstTime) {
            return;
        }
        var targets = aoe.TargetsInArea;
        DamageType damageType;
        Options.TryGetOption(Aoe.EffectOption.DamageType, out damageType, DamageType.Melee, true);
        int damage;
        Options.TryGetOption(Aoe.EffectOption.Damage, out damage, 0, true);
        UnitType[] ignoringTypes;
        Options.TryGetOption(Aoe.EffectOption.IgnoringTypes, out ignoringTypes, new UnitType[0], true);
        foreach (var t in targets) {
            var battleUnit = t as CommonBehaviour;
            if (battleUnit == null) {
                continue;
            }
            if (ignoringTypes.Contains(battleUnit.Type)) {
                continue;
            }
            // The side is 1 when the target is right of the area's x and -1 otherwise, so a target
            // at exactly the same x counts as hit from the left.
            int attackerSideX = t.XYZ.x > aoe.XYZ.x ? 1 : -1;
            AttackManager.DoAttack(null, t, damage, damageType, attackerSideX);
        }
    }
}
