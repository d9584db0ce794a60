/*
 * A nitrogen barrel that spreads a freeze area. After init it plays its "special" clip with Freeze
 * as the animation event, and Freeze spawns a freeze AoE at the barrel's position. Each hit
 * destroys the current AoE and restarts the clip, so the freeze returns the next time the event
 * fires. Die makes sure one freeze has happened before the normal death runs.
 */
using System;
using UnityEngine;

public class NitrogenBehaviour : BarrelBehaviour
{
    public override CreatureTemplate.CreatureType CreatureType {
        get { return CreatureTemplate.CreatureType.item_nitrogen; }
    }

    protected override string AnimationAfterInit {
        get { return CreatureType + "_special"; }
    }

    protected override AnimationEventHandler.AnimationEventDelegate AnimationAfterInitEvent {
        get { return Freeze; }
    }

    private bool wasFreeze;
    private AoeObject freezeAOE;

    private void Freeze() {
        if (GameController.Instance == null) {
            throw new Exception("GameController is null on NitrogenBehaviour.Freeze()");
        }

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.NitrogenExplosion(); });
        freezeAOE = GameController.Instance.AoeTemplates.Spawn(Aoe.Template.Freeze, XYZ);
        wasFreeze = true;
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options) {
        if (freezeAOE != null) {
            Destroy(freezeAOE.gameObject);
        }

        // Restarting the clip at a normalized time of 0.0001 replays it from almost the start, so
        // the Freeze event fires again.
        Animator.Play(AnimationAfterInit, 0, .0001f);

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }

    public override void Die() {
        // A barrel killed before its clip's event ever fired still freezes once when it dies.
        if (!wasFreeze) {
            Freeze();
        }

        base.Die();
    }
}
