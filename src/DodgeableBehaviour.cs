/*
 * A ranged unit that may sidestep instead of making a non-looping melee attack, with a 50% chance
 * when a dodge is allowed. During a dodge, a tween slides the health bar, fear animation place and
 * balloon sideways while the special clip plays, and all damage is ignored while that tween
 * exists. Afterwards the unit moves by the same offset and the overlays return to zero, so the
 * visuals stay where they were. MakeDodgeDebug forces one dodge on the next pass without a melee
 * target.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class DodgeableBehaviour : HumanRangeBehaviour
{
    Tween dodgeTween;
    private bool makeDebudDodge;

    public void MakeDodgeDebug()
    {
        makeDebudDodge = true;
    }

    protected override IEnumerator CoHasNoMeleeTarget()
    {
        if (makeDebudDodge)
        {
            makeDebudDodge = false;
            yield return MakeDodge();
        }

        yield return base.CoHasNoMeleeTarget();
    }

    protected override IEnumerator CoPerformNonLoopMeleeAttack()
    {
        if (CanMakeDodge() && Random.Range(0, 2) == 0)
            yield return MakeDodge();
        else
            yield return base.CoPerformNonLoopMeleeAttack();
    }

    bool CanMakeDodge()
    {
        if (GameController.Settings.Mode == GameController.Mode.PvP)
            return Mathf.Abs(XZ.x) < 230;

        if (PositionChecker.IsPointInsideBase(Team, GetPositionAfterDodge()))
            return false;

        return true;
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        if (dodgeTween != null)
            return false;

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }

    float GetDodgeOffsetX()
    {
        int dodgeDir = -Targeter.MoveDirectionX;

        // The dodge goes against MoveDirectionX. With MoveDirectionX 1, an h_judi gets -73, an
        // h_hero gets -16, and other types keep -1.
        switch (CreatureType)
        {
            case CreatureTemplate.CreatureType.h_judi: dodgeDir *= 73; break;
            case CreatureTemplate.CreatureType.h_hero: dodgeDir *= 16; break;
        }

        return dodgeDir;
    }

    Vector3 GetPositionAfterDodge()
    {
        return XYZ + new Vector3(GetDodgeOffsetX(), 0, 0);
    }

    IEnumerator MakeDodge()
    {
        MakeDodgeTween();

        // Freeze changes during the clip rescale the tween, so the slide keeps pace with the
        // animator speed.
        FreezeEffectChanged += DodgeListenFreeze;
        yield return CoPlayClipOnce(ClipData.HashSpecial);
        FreezeEffectChanged -= DodgeListenFreeze;

        TweenUtils.KillAndNull(ref dodgeTween);
        BattleUnit.PlayClip(ClipData.HashIdle);
        XYZ = GetPositionAfterDodge();
        SetDodgePositionsX(0);
    }

    void DodgeListenFreeze(ICommonBehaviour unit)
    {
        UpdateDodgeTweenTimeScale();
    }

    void SetDodgePositionsX(float x)
    {
        HealthBar.transform.SetLocalX(x);
        BattleUnit.FearAnimationPlace.transform.SetLocalX(x);

        if (Balloon != null)
            Balloon.transform.SetLocalX(x);
    }

    void UpdateDodgeTweenTimeScale()
    {
        if (dodgeTween == null)
            return;

        dodgeTween.timeScale = Creature.Speed.AnimatorSpeed;
    }

    void MakeDodgeTween()
    {
        dodgeTween = DOTween.To(
                () => HealthBar.transform.localPosition.x,
                c =>
                {
                    SetDodgePositionsX(c);
                },
                GetDodgeOffsetX(), 0.7f)
            .SetEase(Ease.InOutQuad)
            .OnKill(() => dodgeTween = null);
        UpdateDodgeTweenTimeScale();
    }
}
