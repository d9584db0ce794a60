/*
 * Maps each battle event to one clip field or clip list and sends every call through two private
 * helpers. PlayRandom picks a clip from a list and remembers, per list, which index it played
 * last. Play drops unassigned clips, falls back to sourceBattle when no source is given, and hands
 * the clip to SoundManager. Interface cues go to sourceGui, looping engine and saw sounds pass
 * loop=true, and the saw's None state stops its source through the manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's sounds, loaded from their bundle for the battle scene. A sound of a unit plays on
/// the unit's own source when one is given, otherwise on this player's battle source; where a
/// sound has several clips, a different one from the last is picked.
/// </summary>
public class SoundsBattle : MonoBehaviour
{
    /// <summary>
    /// One inspector entry pairing a weapon type with the clips it may fire. WeaponShoot takes the
    /// first entry whose type matches, so a later entry for the same type never plays.
    /// </summary>
    [Serializable]
    public class WeaponSounds
    {
        public Weapon.WeaponType Weapon;
        public List<AudioClip> Clips;
    }

    /// <summary>
    /// Fallback for every sound played without a source of its own; when this is unassigned too,
    /// such a sound is skipped entirely by Play.
    /// </summary>
    [SerializeField] private AudioSource sourceBattle;
    /// <summary>
    /// Receives the battle-wide cues in the Battle region. If left unassigned, Play treats the null
    /// like any missing source and these cues go to sourceBattle instead.
    /// </summary>
    [SerializeField] private AudioSource sourceGui;

    /// <summary>
    /// Lists go through PlayRandom and single clips through Play; an empty list or an unassigned
    /// clip makes that event silent rather than throwing.
    /// </summary>
    [SerializeField] private List<AudioClip> soundsMeleeHit;
    [SerializeField] private List<AudioClip> soundsMeleeCritical;
    [SerializeField] private List<AudioClip> soundsSpecialMeleeHit;
    [SerializeField] private List<AudioClip> soundsRangeHit;
    [SerializeField] private AudioClip soundPoisonDamage;
    [SerializeField] private AudioClip soundFireDamage;
    [SerializeField] private List<WeaponSounds> soundsWeapons;
    [SerializeField] private AudioClip soundMinigun;
    [SerializeField] private AudioClip soundFlamethrower;

    [SerializeField] private List<AudioClip> soundsHumanDeathMale;
    [SerializeField] private List<AudioClip> soundsHumanDeathFemale;
    [SerializeField] private List<AudioClip> soundsZombieDeath;
    [SerializeField] private AudioClip soundBigZombieDeath;
    [SerializeField] private AudioClip soundDogZombieDeath;
    [SerializeField] private AudioClip soundCarBumperZombieDeath;

    [SerializeField] private List<AudioClip> soundsObjectHit;
    [SerializeField] private List<AudioClip> soundsBarricadeAttacked;
    [SerializeField] private AudioClip soundBarrelHit;
    [SerializeField] private AudioClip soundBarrelExplosion;
    [SerializeField] private AudioClip soundObjectExplosion;
    [SerializeField] private AudioClip soundBaseExplosion;
    [SerializeField] private AudioClip soundSmallExplosion;
    [SerializeField] private AudioClip soundGrenadeBlast;
    [SerializeField] private AudioClip soundNitrogenExplosion;
    [SerializeField] private AudioClip soundMolotov;
    [SerializeField] private AudioClip soundLightning;
    [SerializeField] private AudioClip soundUseMedkit;

    [SerializeField] private AudioClip soundBusMoving;
    [SerializeField] private AudioClip soundBusWaiting;
    [SerializeField] private AudioClip soundBusSlows;
    [SerializeField] private AudioClip soundBusMoveBack;

    [SerializeField] private AudioClip soundSawStart;
    [SerializeField] private AudioClip soundSawLoop;
    [SerializeField] private AudioClip soundSawRelease;

    [SerializeField] private AudioClip soundCephStart;
    [SerializeField] private AudioClip soundCephMelee;
    [SerializeField] private AudioClip soundCephUlt;
    [SerializeField] private AudioClip soundAlienCopHeal;
    [SerializeField] private AudioClip soundBossKick;
    [SerializeField] private AudioClip soundDemonEating;
    [SerializeField] private AudioClip soundEggDeath;
    [SerializeField] private AudioClip soundHatching;
    [SerializeField] private AudioClip soundInsectDeath;
    [SerializeField] private AudioClip soundInsectFall;
    [SerializeField] private AudioClip soundInsectJump;
    [SerializeField] private AudioClip soundKamikazeCharge;
    [SerializeField] private AudioClip soundShielderSneeze;
    [SerializeField] private AudioClip soundSphereAgression;
    [SerializeField] private AudioClip soundSphereDeath;
    [SerializeField] private AudioClip soundTelecineticBlast;
    [SerializeField] private AudioClip soundTurretDetect;
    [SerializeField] private AudioClip soundVanKick;
    [SerializeField] private AudioClip soundWitchCry;

    [SerializeField] private AudioClip soundLoot;
    [SerializeField] private AudioClip soundBuff;
    [SerializeField] private AudioClip soundFinalWave;
    [SerializeField] private AudioClip soundFinalWaveStart;
    [SerializeField] private AudioClip soundBattleLose;
    [SerializeField] private AudioClip soundStar;
    [SerializeField] private AudioClip soundPVPStarWithoutWin;

    /// <summary>
    /// Last index picked for each clip list, keyed by the list object itself (List compares by
    /// reference), so each list keeps its own no-repeat memory. An entry is added the first time a
    /// list plays and stays for the component's lifetime.
    /// </summary>
    private readonly Dictionary<object, int> lastIndexes = new Dictionary<object, int>();

    /// <summary>
    /// Read on every call, not cached; SoundManager.Instance must already be set when Awake or any
    /// sound method runs, since nothing here checks it for null.
    /// </summary>
    private SoundManager Manager { get { return SoundManager.Instance; } }

    /// <summary>
    /// Runs once; with no battle source assigned nothing is routed here, and sounds that would fall
    /// back to it are later skipped by Play.
    /// </summary>
    private void Awake()
    {
        // The battle's own source pauses with the battle and fades out at its end.
        if (sourceBattle != null)
        {
            Manager.SetBattleMixerGroupToSource(sourceBattle);
        }
    }

    #region Hits

    /// <summary>
    /// Picks from the critical list when isCritical is true, otherwise from the normal list, and
    /// always plays on the battle source because no source is passed.
    /// </summary>
    public void MeleeHit(bool isCritical, ICommonBehaviour dealer)
    {
        PlayRandom(null, isCritical ? soundsMeleeCritical : soundsMeleeHit);
    }

    public void SpecialMeleeHit(CommonUnitBehaviour dealer, AudioSource source)
    {
        PlayRandom(source, soundsSpecialMeleeHit);
    }

    public void RangeHit(ICommonBehaviour dealer)
    {
        PlayRandom(null, soundsRangeHit);
    }

    public void PoisonDamage(AudioSource source)
    {
        Play(source, soundPoisonDamage);
    }

    public void PlayFireDamage(ICommonBehaviour target)
    {
        Play(null, soundFireDamage);
    }

    public void ObjectHit()
    {
        PlayRandom(null, soundsObjectHit);
    }

    public void BarrelHit()
    {
        Play(null, soundBarrelHit);
    }

    /// <summary>
    /// Plays on the first of the base's sources that is free, so hits in a row overlap.
    /// </summary>
    public void BarricadeAttacked(List<AudioSource> sources)
    {
        AudioSource source = null;
        if (sources != null)
        {
            // Takes the first source that is non-null and not playing; null entries are passed
            // over.
            source = sources.Find(s => s != null && !s.isPlaying);
            // If every source is busy or null, the first entry is reused even while playing, and a
            // null there, like a null or empty list, sends the hit to sourceBattle. Example: [A
            // playing, B playing] gives A; [] gives sourceBattle.
            if (source == null && sources.Count > 0)
            {
                source = sources[0];
            }
        }
        PlayRandom(source, soundsBarricadeAttacked);
    }

    #endregion

    #region Weapons

    /// <summary>
    /// A turret brings its own list of shots; other weapons play their type's clips.
    /// </summary>
    public void WeaponShoot(AudioSource source, Weapon.WeaponType weapon, SoundList soundList)
    {
        // A SoundList plays by itself, so the source and weapon type take no part on this path.
        if (soundList != null)
        {
            soundList.PlaySound();
            return;
        }

        // No weapon table assigned: every weapon without its own SoundList stays silent.
        if (soundsWeapons == null)
        {
            return;
        }

        // The matching entry's Clips list is also PlayRandom's key, so each weapon type avoids
        // repeating its own last shot. No match plays nothing.
        var sounds = soundsWeapons.Find(w => w.Weapon == weapon);
        if (sounds != null)
        {
            PlayRandom(source, sounds.Clips);
        }
    }

    public void PlayMinigun(AudioSource source)
    {
        Play(source, soundMinigun);
    }

    /// <summary>
    /// Looped while the flame burns; the flamethrower stops its source.
    /// </summary>
    public void PlayFlamethrower(AudioSource source)
    {
        Play(source, soundFlamethrower, true);
    }

    /// <summary>
    /// The saw's start, its looped run and its release; None silences it.
    /// </summary>
    public void PlaySaw(SawSoundController.State state, AudioSource source)
    {
        // Start and Release play once and Loop repeats until another call. None and any other
        // unlisted value stop the given source, and with a null source nothing is stopped.
        switch (state)
        {
            case SawSoundController.State.Start:
                Play(source, soundSawStart);
                break;
            case SawSoundController.State.Loop:
                Play(source, soundSawLoop, true);
                break;
            case SawSoundController.State.Release:
                Play(source, soundSawRelease);
                break;
            default:
                if (source != null)
                {
                    Manager.StopPlaying(source);
                }
                break;
        }
    }

    #endregion

    #region Deaths

    public void PlayHumanDeath(CreatureTemplate.CreatureGender gender)
    {
        // Any value other than Female gets the male list.
        PlayRandom(null, gender == CreatureTemplate.CreatureGender.Female ? soundsHumanDeathFemale : soundsHumanDeathMale);
    }

    public void CommonZombieDeath()
    {
        PlayRandom(null, soundsZombieDeath);
    }

    public void BigZombieDeath()
    {
        Play(null, soundBigZombieDeath);
    }

    public void DogZombieDeath()
    {
        Play(null, soundDogZombieDeath);
    }

    public void CarBumperZombieDeath()
    {
        Play(null, soundCarBumperZombieDeath);
    }

    public void PlayEggDeath()
    {
        Play(null, soundEggDeath);
    }

    public void PlayInsectDeath()
    {
        Play(null, soundInsectDeath);
    }

    public void PlaySphereDeath()
    {
        Play(null, soundSphereDeath);
    }

    #endregion

    #region Explosions

    public void BarrelExplosion()
    {
        Play(null, soundBarrelExplosion);
    }

    public void ObjectExplosion(AudioSource source)
    {
        Play(source, soundObjectExplosion);
    }

    public void PlayBaseExplosion(AudioSource source)
    {
        Play(source, soundBaseExplosion);
    }

    public void SmallExplosion(AudioSource source)
    {
        Play(source, soundSmallExplosion);
    }

    public void PlayGrenadeBlast()
    {
        Play(null, soundGrenadeBlast);
    }

    public void NitrogenExplosion()
    {
        Play(null, soundNitrogenExplosion);
    }

    public void PlayMolotov(AudioSource source)
    {
        Play(source, soundMolotov);
    }

    public void PlayLightning(AudioSource source)
    {
        Play(source, soundLightning);
    }

    #endregion

    #region Units

    public void UseMedkit()
    {
        Play(null, soundUseMedkit);
    }

    public void CephStart(AudioSource source)
    {
        Play(source, soundCephStart);
    }

    public void CephMelee(AudioSource source)
    {
        Play(source, soundCephMelee);
    }

    public void CephUlt(AudioSource source)
    {
        Play(source, soundCephUlt);
    }

    public void PlayAlienCopHeal(AudioSource source)
    {
        Play(source, soundAlienCopHeal);
    }

    public void PlayBossKick(AudioSource source)
    {
        Play(source, soundBossKick);
    }

    public void PlayDemonEating(AudioSource source)
    {
        Play(source, soundDemonEating);
    }

    public void PlayHatching(AudioSource source)
    {
        Play(source, soundHatching);
    }

    public void PlayInsectFall(AudioSource source)
    {
        Play(source, soundInsectFall);
    }

    public void PlayInsectJump(AudioSource source)
    {
        Play(source, soundInsectJump);
    }

    public void PlayKamikazeCharge(AudioSource source)
    {
        Play(source, soundKamikazeCharge);
    }

    public void PlayShielderSneeze(AudioSource source)
    {
        Play(source, soundShielderSneeze);
    }

    public void PlaySphereAgression(AudioSource source)
    {
        Play(source, soundSphereAgression);
    }

    public void PlayTelecineticBlast(AudioSource source)
    {
        Play(source, soundTelecineticBlast);
    }

    public void PlayTurretDetect(AudioSource source)
    {
        Play(source, soundTurretDetect);
    }

    public void PlayVanKick()
    {
        Play(null, soundVanKick);
    }

    public void WitchCry(AudioSource source)
    {
        Play(source, soundWitchCry);
    }

    /// <summary>
    /// The car's engine follows its state: looped while moving, waiting or backing, once when it
    /// slows down.
    /// </summary>
    public void PlayBusSound(AudioSource source, CommonCar.State state)
    {
        // States not listed here neither play nor stop anything; this call leaves the source as it
        // is.
        switch (state)
        {
            case CommonCar.State.Moving:
                Play(source, soundBusMoving, true);
                break;
            case CommonCar.State.Waiting:
                Play(source, soundBusWaiting, true);
                break;
            case CommonCar.State.Slows:
                Play(source, soundBusSlows);
                break;
            case CommonCar.State.MoveBack:
                Play(source, soundBusMoveBack, true);
                break;
        }
    }

    #endregion

    #region Battle

    public void DoLoot()
    {
        Play(sourceGui, soundLoot);
    }

    public void BuffBattle()
    {
        Play(sourceGui, soundBuff);
    }

    public void FinalWave()
    {
        Play(sourceGui, soundFinalWave);
    }

    public void PlayFinalWaveStart()
    {
        Play(sourceGui, soundFinalWaveStart);
    }

    public void PlayBattleLose()
    {
        Play(sourceGui, soundBattleLose);
    }

    public void Star()
    {
        Play(sourceGui, soundStar);
    }

    public void PVPStarWithoutWin()
    {
        Play(sourceGui, soundPVPStarWithoutWin);
    }

    #endregion

    /// <summary>
    /// The clip is checked before the target, so an unassigned clip never touches a source. In this
    /// file only the flamethrower, the saw loop and the bus's moving, waiting and backing states
    /// pass loop=true.
    /// </summary>
    private void Play(AudioSource source, AudioClip clip, bool loop = false)
    {
        if (clip == null)
        {
            return;
        }

        // Unity objects compare equal to null once destroyed, so a source destroyed with its unit
        // also falls back to sourceBattle here.
        var target = source != null ? source : sourceBattle;
        if (target == null)
        {
            return;
        }

        Manager.PlaySound(target, clip, loop);
    }

    /// <summary>
    /// Trace with three clips: the first call finds no entry and passes -1, and SoundManager picks
    /// an index, say 2, which is stored. The next call passes 2 in, and whatever index comes back
    /// through ref replaces it.
    /// </summary>
    private void PlayRandom(AudioSource source, List<AudioClip> clips)
    {
        // Returns before touching lastIndexes, so an empty or unassigned list leaves no entry
        // behind.
        if (clips == null || clips.Count == 0)
        {
            return;
        }

        int lastIndex;
        if (!lastIndexes.TryGetValue(clips, out lastIndex))
        {
            lastIndex = -1;
        }
        var clip = Manager.GetRandomArrayElement(clips, ref lastIndex);
        // Stored even when the picked clip is null, so an unassigned slot inside a list still
        // counts as the last pick.
        lastIndexes[clips] = lastIndex;
        Play(source, clip);
    }
}
