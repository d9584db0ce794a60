/*
 * Holds the Animator state hashes that the battle code plays by integer id. They are computed
 * once, when the class is first used, so no state name is hashed again during play. Each value is
 * only as good as its string: StringToHash is case-sensitive, so a state renamed in an animator
 * controller no longer matches its field here.
 */
using UnityEngine;

/// <summary>
/// Animator state hashes of the clips the battle plays, each Animator.StringToHash of the state's
/// name (the name after "Hash"; BattleUnit.GetClip("Melee1") finds the same hash by name).
/// </summary>
public static class ClipData
{
    /// <summary>
    /// These are static readonly rather than const because StringToHash has to run at type
    /// initialization, which a const cannot express.
    /// </summary>
    public static readonly int HashAim = Animator.StringToHash("Aim");
    public static readonly int HashAnim = Animator.StringToHash("Anim");
    /// <summary>
    /// Appear and Disappear each have a plain state and Default, Grenade and Minigun variants, and
    /// Fire has Default, Manual, Minigun and Near. Each name hashes separately, so a variant is not
    /// found through its plain state.
    /// </summary>
    public static readonly int HashAppear = Animator.StringToHash("Appear");
    public static readonly int HashAppearDefault = Animator.StringToHash("AppearDefault");
    public static readonly int HashAppearGrenade = Animator.StringToHash("AppearGrenade");
    public static readonly int HashAppearMinigun = Animator.StringToHash("AppearMinigun");
    public static readonly int HashDeath = Animator.StringToHash("Death");
    public static readonly int HashDisappear = Animator.StringToHash("Disappear");
    public static readonly int HashDisappearDefault = Animator.StringToHash("DisappearDefault");
    public static readonly int HashDisappearGrenade = Animator.StringToHash("DisappearGrenade");
    public static readonly int HashDisappearMinigun = Animator.StringToHash("DisappearMinigun");
    public static readonly int HashDischarge = Animator.StringToHash("Discharge");
    public static readonly int HashFailed = Animator.StringToHash("Failed");
    public static readonly int HashFire = Animator.StringToHash("Fire");
    public static readonly int HashFireDefault = Animator.StringToHash("FireDefault");
    public static readonly int HashFireManual = Animator.StringToHash("FireManual");
    public static readonly int HashFireMinigun = Animator.StringToHash("FireMinigun");
    public static readonly int HashFireNear = Animator.StringToHash("FireNear");
    public static readonly int HashFx = Animator.StringToHash("Fx");
    public static readonly int HashGreen = Animator.StringToHash("Green");
    public static readonly int HashHand = Animator.StringToHash("Hand");
    public static readonly int HashIdle = Animator.StringToHash("Idle");
    /// <summary>
    /// Idle, Idle2 and Idle3 are separate states with separate hashes; numbered names are hashed
    /// exactly as written.
    /// </summary>
    public static readonly int HashIdle2 = Animator.StringToHash("Idle2");
    public static readonly int HashIdle3 = Animator.StringToHash("Idle3");
    public static readonly int HashIdleCharging = Animator.StringToHash("IdleCharging");
    public static readonly int HashMegahit = Animator.StringToHash("Megahit");
    public static readonly int HashMelee = Animator.StringToHash("Melee");
    public static readonly int HashMeleeCritical = Animator.StringToHash("MeleeCritical");
    public static readonly int HashMeleeLoop = Animator.StringToHash("MeleeLoop");
    public static readonly int HashMeleeLoopStart = Animator.StringToHash("MeleeLoopStart");
    public static readonly int HashMeleeSpecial = Animator.StringToHash("MeleeSpecial");
    public static readonly int HashMove = Animator.StringToHash("Move");
    public static readonly int HashMove2 = Animator.StringToHash("Move2");
    public static readonly int HashOk = Animator.StringToHash("Ok");
    public static readonly int HashReload = Animator.StringToHash("Reload");
    public static readonly int HashReload2 = Animator.StringToHash("Reload2");
    /// <summary>
    /// Every entry pairs one name with one hash, so adding a state means adding a field here with
    /// the exact state name.
    /// </summary>
    public static readonly int HashSpawn = Animator.StringToHash("Spawn");
    public static readonly int HashSpecial = Animator.StringToHash("Special");
    public static readonly int HashSpecialIdle = Animator.StringToHash("SpecialIdle");
    public static readonly int HashSpecialStart = Animator.StringToHash("SpecialStart");
    public static readonly int HashSuck = Animator.StringToHash("Suck");
    public static readonly int HashTargetAreaUnit = Animator.StringToHash("TargetAreaUnit");
    public static readonly int HashTargetSelected = Animator.StringToHash("TargetSelected");
    public static readonly int HashThrowGrenade = Animator.StringToHash("ThrowGrenade");
    public static readonly int HashWhite = Animator.StringToHash("White");
}
