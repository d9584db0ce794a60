/*
 * Replaces the melee attack with a second reload animation.
 */
using System.Collections;

public class HumanCopBehaviour : HumanRangeBehaviour {

    int clipReload2;

    protected override void InitAnimationClips() {
        base.InitAnimationClips();
        clipReload2 = BattleUnit.GetClip(ClipData.HashReload2);
    }

    protected override IEnumerator CoAttackMelee(ICommonBehaviour meleeTarget, int clipWait) {
        // Reloads with clipReload2 instead of attacking.
        return CoReload(clipReload2, 1);
    }
}
