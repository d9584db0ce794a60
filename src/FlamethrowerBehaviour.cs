/*
 * Adds a flame particle effect and a looping sound to a ranged human. Both are switched on
 * whenever the unit's animation changes to the fire clip and off for any other clip. The effect is
 * parented to the sprite container and mirrored whenever the Targeter reports a new move
 * direction. Under sand weather, the flame's horizontal particle speed is halved. In PvP, a target
 * that fully resists this weapon's damage type is attacked only in melee.
 */
using Creature.Weapon;
using UnityEngine;

public class FlamethrowerBehaviour : HumanRangeBehaviour
{
    /// <summary>
    /// These are local offsets under the sprite container. The flipped offset is not a mirror of
    /// the normal one: x is 14 in one case and -44 in the other.
    /// </summary>
    private static readonly Vector3 FireEffectOffsetNormal = new Vector3(14, 30, -0.1f);
    private static readonly Vector3 FireEffectOffsetFlipped = new Vector3(-44, 30, -0.1f);

    private static readonly Vector3 FireEffectScaleNormal = new Vector3(1, 1, 1);
    private static readonly Vector3 FireEffectScaleFlipped = new Vector3(-1, 1, 1);

    private ParticleSystem FireEffect
    {
        get;
        set;
    }
    private AudioSource FlamethrowerSource
    {
        get;
        set;
    }

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);

        FireEffect = Object.Instantiate(GameController.Instance.BattleEffects.FlamethrowerFire);
        // The effect is parented with its local values kept, and OnMoveDirectionSetEvent then
        // positions it.
        FireEffect.transform.SetParent(info.BattleUnit.SpriteContainer.transform, false);

        Targeter.MoveDirectionSetEvent += OnMoveDirectionSetEvent;
        OnMoveDirectionSetEvent();

        // The effect stays off until ClipChangingCallback sees the fire clip.
        FireEffect.Stop();
        
        if (GameController.Instance.Weather != null && GameController.Instance.Weather.SandEffect.IsEnabled)
        {
            // The velocity module is a handle onto the particle system, so setting xMultiplier on
            // the local copy changes the live effect. For example, a multiplier of 2 becomes 1.
            var flameVelocity = FireEffect.velocityOverLifetime;
            flameVelocity.xMultiplier = FireEffect.velocityOverLifetime.xMultiplier * 0.5f;
        }

        // The separate AudioSource lets the loop play and stop without affecting the unit's main
        // AudioSource.
        FlamethrowerSource = info.BattleUnit.gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetBattleMixerGroupToSource(FlamethrowerSource);

        FlamethrowerSource.loop = true;
        SoundManager.Instance.AddBattleAudioChecker(FlamethrowerSource, paused => !paused);
    }

    private void OnMoveDirectionSetEvent()
    {
        // Apply some offsets for flipped behaviour
        var currentMoveDirection = Targeter.MoveDirectionX;
        // Any direction other than exactly 1, such as -1 or 0, selects the flipped offset and the
        // negative x scale.
        FireEffect.transform.localPosition = currentMoveDirection != 1 ? FireEffectOffsetFlipped : FireEffectOffsetNormal;
        FireEffect.transform.localScale = currentMoveDirection != 1 ? FireEffectScaleFlipped : FireEffectScaleNormal;
    }

    public override void ClipChangingCallback(int clip)
    {
        base.ClipChangingCallback(clip);

        // The callback can arrive before InitHuman has created the effect. In that case, it
        // returns after the base handling.
        if (FireEffect == null)
        {
            return;
        }

        if (clip == ClipFire)
        {
            FireEffect.Play();
            FlamethrowerSound(true);
        }
        else
        {
            FireEffect.Stop();
            FlamethrowerSound(false);
        }
    }

    private void FlamethrowerSound(bool activate)
    {
        if (FlamethrowerSource == null)
        {
            return;
        }

        // Play and stop requests that match the current state are ignored, so repeated fire clips
        // do not restart the loop.
        if (activate == FlamethrowerSource.isPlaying)
        {
            return;
        }

        if (activate)
        {
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayFlamethrower(FlamethrowerSource));
        }
        else
        {
            SoundManager.Instance.StopPlaying(FlamethrowerSource);
        }
    }

    public override void Destroy()
    {
        // The loop is stopped before base teardown runs.
        FlamethrowerSound(false);
        base.Destroy();
    }

    protected override bool WillOnlyMeleeAttackTarget(ICommonBehaviour target)
    {
        if (GameController.Settings.Mode != GameController.Mode.PvP)
        {
            return false;
        }

        // Returns true only in PvP and only when the target's resist to the flamethrower damage
        // type is at least 1, for example 1.0 for full immunity.
        var apply = target.GetResist(Creature.Weapon.Damage.Type) >= 1;
        return apply;
    }
}
