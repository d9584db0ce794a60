/*
 * Holds, as one asset, the references to the prefabs and sprites used for battle effects, and
 * hands them out through read-only properties. The references come from the asset's serialized
 * data. None of the getters instantiates or copies anything: each returns what was stored, so an
 * unassigned slot comes back as null. FxPoisonBlood is the only getter with logic, and it picks a
 * random variant on each read. FxLightingSpawner is the only member created in code rather than
 * loaded from the asset.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Because this is a ScriptableObject, one instance is shared by everything that references the
/// asset, and no member here changes a field after load.
/// </summary>
public class BattleEffects : ScriptableObject
{
    [SerializeField]
    private AnimatedBattleFx animatedBattleFx;

    [SerializeField]
    private FxBalloon fxBalloon;

    /// <summary>
    /// Nine single slots share the FadingBattleFx type (from here through fxDeathBlood, plus
    /// fxSwatShot), so they differ only by the prefab assigned in the asset.
    /// </summary>
    [SerializeField]
    private FadingBattleFx fxBigSpark;

    [SerializeField]
    private FadingBattleFx fxBloodExplosion;

    [SerializeField]
    private FadingBattleFx fxBloodExplosionSmall;

    [SerializeField]
    private FadingBattleFx fxAlienDeathExplosion;

    [SerializeField]
    private FadingBattleFx fxBloodSplash;

    [SerializeField]
    private FadingBattleFx fxBloodShot;

    [SerializeField]
    private FadingBattleFx fxCommonBlood;

    [SerializeField]
    private FadingBattleFx fxDeathBlood;

    [SerializeField]
    private FxCreatureCorpse fxCreatureCorpse;

    [SerializeField]
    private FxDamageText fxDamageText;

    /// <summary>
    /// fxDecal and fxTimeOrderDecal are both FxDecal prefabs, and only the assigned prefab tells
    /// them apart.
    /// </summary>
    [SerializeField]
    private FxDecal fxDecal;

    [SerializeField]
    private FxDecal fxTimeOrderDecal;

    /// <summary>
    /// Four slots reuse FxDustExplosion: this one, fxLightning, witchCry and bangExplosion, so each
    /// is distinguished only by its assigned prefab.
    /// </summary>
    [SerializeField]
    private FxDustExplosion fxDustExplosion;

    [SerializeField]
    private FxDustExplosion fxLightning;

    [SerializeField]
    private FxHealthBar fxHealthBar;

    [SerializeField]
    private FxLoot fxLoot;

    [SerializeField]
    private FxLootItem fxLootItem;

    [SerializeField]
    private FxBurning fxBurning;

    [SerializeField]
    private FxDustExplosion witchCry;

    [SerializeField]
    private FxCritEffect fxCritEffect;

    [SerializeField]
    private FxBulletHit fxBulletHit;

    [SerializeField]
    private FxEarnedResourceText fxEarnedResourceText;

    [SerializeField]
    private FxBuff fxBuff;

    /// <summary>
    /// This is a list of variants rather than one prefab, and FxPoisonBlood chooses among them on
    /// each read.
    /// </summary>
    [SerializeField]
    private List<FadingBattleFx> fxPoisonBlood;

    /// <summary>
    /// This is stored as a plain SpriteRenderer, like fxCrack, so callers receive the renderer
    /// component of the prefab rather than an effect script.
    /// </summary>
    [SerializeField]
    private SpriteRenderer redCrossPrefab;

    [SerializeField]
    private ShielderSmoke shielderSmokePrefab;

    [SerializeField]
    private FxBlackSmoke fxBlackSmoke;

    /// <summary>
    /// This is a bare ParticleSystem reference, like healParticles.
    /// </summary>
    [SerializeField]
    private ParticleSystem flamethrowerFire;

    [SerializeField]
    private FxDustExplosion bangExplosion;

    [SerializeField]
    private FxPVPBadge fxPVPBadge;

    [SerializeField]
    private SpriteRenderer fxCrack;

    [SerializeField]
    private FxCephalopodaDeathExplosions fxCephalopodaDeathExplosions;

    /// <summary>
    /// This is a Sprite asset rather than a prefab, so it carries no GameObject of its own and has
    /// to be shown through some renderer.
    /// </summary>
    [SerializeField]
    private Sprite fxShieldDecal;

    [SerializeField]
    private FadingBattleFx fxSwatShot;

    [SerializeField]
    private FxRain fxRain;

    [SerializeField]
    private FxReflections fxReflectionsPrefab;

    [SerializeField]
    private ParticleSystem healParticles;

    [SerializeField]
    private FxZombieMegaDamage fxZombieMegaDamagePrefab;

    /// <summary>
    /// It has no SerializeField attribute, so it is not read from the asset. It is built with the
    /// instance, and the single spawner is shared by every user of this asset.
    /// </summary>
    private FxLightingSpawner fxLightingSpawner = new FxLightingSpawner();

    public FadingBattleFx FxSwatShot { get { return fxSwatShot; } }

    public AnimatedBattleFx AnimatedBattleFx { get { return animatedBattleFx; } }
    public FxBalloon FxBalloon { get { return fxBalloon; } }
    public FadingBattleFx FxBigSpark { get { return fxBigSpark; } }
    public FadingBattleFx FxBloodExplosion { get { return fxBloodExplosion; } }
    public FadingBattleFx FxBloodExplosionSmall { get { return fxBloodExplosionSmall; } }
    public FadingBattleFx FxAlienDeathExplosion { get { return fxAlienDeathExplosion; } }
    public FadingBattleFx FxBloodSplash { get { return fxBloodSplash; } }
    public FadingBattleFx FxBloodShot { get { return fxBloodShot; } }
    public FadingBattleFx FxCommonBlood { get { return fxCommonBlood; } }
    public FadingBattleFx FxDeathBlood { get { return fxDeathBlood; } }
    public FxCreatureCorpse FxCreatureCorpse { get { return fxCreatureCorpse; } }
    public FxDamageText FxDamageText { get { return fxDamageText; } }
    public FxDecal FxDecal { get { return fxDecal; } }
    public FxDecal FxTimeOrderDecal { get { return fxTimeOrderDecal; } }
    public FxDustExplosion FxDustExplosion { get { return fxDustExplosion; } }
    public FxDustExplosion FxLightning { get { return fxLightning; } }
    public FxHealthBar FxHealthBar { get { return fxHealthBar; } }
    public FxLoot FxLoot { get { return fxLoot; } }
    public FxLootItem FxLootItem { get { return fxLootItem; } }
    public FxBurning FxBurning { get { return fxBurning; } }
    public FxDustExplosion WitchCry { get { return witchCry; } }
    public FxCritEffect FxCritEffext { get { return fxCritEffect; } }
    public FxBulletHit FxBulletHit { get { return fxBulletHit; } }
    public FxEarnedResourceText FxEarnedResourceText { get { return fxEarnedResourceText; } }
    public FxBuff FxBuff { get { return fxBuff; } }
    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so with 3 entries it returns index
    /// 0, 1 or 2. Two reads can yield different prefabs. An empty list makes the indexer throw,
    /// because Range(0, 0) returns 0.
    /// </summary>
    public FadingBattleFx FxPoisonBlood { get { return fxPoisonBlood[Random.Range(0, fxPoisonBlood.Count)]; } }
    public SpriteRenderer RedCrossPrefab { get { return redCrossPrefab; } }
    public ShielderSmoke ShielderSmokePrefab { get { return shielderSmokePrefab; } }
    public FxBlackSmoke FxBlackSmoke { get { return fxBlackSmoke; } }
    public ParticleSystem FlamethrowerFire { get { return flamethrowerFire; } }
    public FxDustExplosion BangExplosion { get { return bangExplosion; } }
    /// <summary>
    /// This returns the code-created spawner, not an asset reference.
    /// </summary>
    public FxLightingSpawner FxLightingSpawner { get { return fxLightingSpawner; } }
    public FxPVPBadge FxPVPBadge { get { return fxPVPBadge; } }
    public SpriteRenderer FxCrack { get { return fxCrack; } }
    public FxCephalopodaDeathExplosions FxCephalopodaDeathExplosions { get { return fxCephalopodaDeathExplosions; } }
    public Sprite FxShieldDecal { get { return fxShieldDecal; } }
    public FxRain FxRain { get { return fxRain; } }
    public FxReflections FxReflectionsPrefab { get { return fxReflectionsPrefab; } }
    public ParticleSystem HealParticles { get { return healParticles; } }
    public FxZombieMegaDamage FxZombieMegaDamagePrefab { get { return fxZombieMegaDamagePrefab; } }
}
