/*
 * Shared battle logic for unit subclasses: targeting, melee hits, animation coroutines, death
 * handling, blood and hit effects, morale and the freeze debuff. Subclasses run their own
 * coroutines and call the helpers here: CoPlayClipOnce and CoIdle for animation, Attack for melee
 * hits, and Die then CoDie for death. Attacked records how the unit died. Die and CoDie then use
 * that record to choose fire disintegration, a small explosion, the death pose, or a conversion
 * into another creature. Agility and Aggression are the creature's base values plus the results of
 * modifier delegates that the morale debuff adds and removes. The freeze debuff forces both to
 * zero until a fixed-time timer clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class CommonUnitBehaviour : CommonBehaviour, MoraleV2Manager.IMoraleEntity
{
    /// <summary>
    /// Picks the prefab, random offset and mirroring in SpawnBlood; None uses the common blood
    /// prefab.
    /// </summary>
    protected enum BloodType
    {
        None,
        Poison,
        Death,
    }

    /// <summary>
    /// Creature types that may explode when they die. Die rolls Random.Range(0, 100) &lt; Chance,
    /// so 100 always explodes, 50 explodes about half the time, and 0 never passes the roll. A
    /// zero-chance entry still supplies the template and offset when SmallExplosionDeath is called
    /// directly for that type.
    /// </summary>
    private static readonly Dictionary<CreatureTemplate.CreatureType, SmallExplosionInfo> UnitsWithSmallExplosionDeath =
        new Dictionary<CreatureTemplate.CreatureType, SmallExplosionInfo>
        {
            {CreatureTemplate.CreatureType.h_welder, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100)},
            {CreatureTemplate.CreatureType.h_flamethrower, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100)},
            {CreatureTemplate.CreatureType.z_firefighter, new SmallExplosionInfo(Aoe.Template.FirefighterExplosion, 100)},
            {CreatureTemplate.CreatureType.h_firefighter, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 50, true)},
            {CreatureTemplate.CreatureType.z_chineseExpl, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 100)},
            {CreatureTemplate.CreatureType.h_grenader, new SmallExplosionInfo(Aoe.Template.SmallFireExplosion, 0, false, 38)},
        };

    /// <summary>
    /// Immutable per-type explosion data. OffsetX is multiplied by FatalDamageDirectionX.
    /// BurningDisintegration adds the burning effect unless DenyFireDisintegration is set.
    /// </summary>
    private class SmallExplosionInfo
    {
        public SmallExplosionInfo(Aoe.Template template, float chance, bool burningDisintegration = false, float offsetX = 0)
        {
            Template = template;
            Chance = chance;
            BurningDisintegration = burningDisintegration;
            OffsetX = offsetX;
        }

        public Aoe.Template Template { get; private set; }
        public float Chance { get; private set; }
        public bool BurningDisintegration { get; private set; }
        public float OffsetX { get; private set; }
    }

    #region Protected Fields

    private CreatureInstance creature;

    #endregion


    #region Events
    /// <summary>
    /// Starts as an empty delegate, so it can be invoked without a null check.
    /// </summary>
    public event Action FreezeDebuffActiveChanged = () => { };

    #endregion


    #region Protected Properties

    public BattleUnit BattleUnit { get; protected set; }
    protected int ClipIdle { get; set; }
    protected bool IsNextAttackCritical { get; set; }
    protected int ClipMeleeCritical { get; set; }
    protected bool DenyFireDisintegration { get; set; }

    /// <summary>
    /// Set by SetFreezeEffect when a freeze ends and cleared by DelayedFreezeDebuffCancel. While
    /// true, Agility and Aggression both read 0.
    /// </summary>
    protected bool FreezeDebuffActive { get; private set; }

    /// <summary>
    /// Needs both an idle clip and a nonzero template IdleCount; when this is false, CoIdle just
    /// waits one frame.
    /// </summary>
    protected bool HaveIdle
    {
        get { return ClipIdle != 0 && Creature.Template.IdleCount != 0; }
    }

    protected bool CanRest
    {
        get { return HaveIdle; }
    }

    private FxHealthBar healthBar;

    public bool HaveResistForFreezeDebuff { get; set; }

    protected bool DenyStartMainCoroutineOnInit { get; set; }

    public override Vector3 Scale
    {
        get { return BattleUnit.SpriteScale; }
        set { BattleUnit.SpriteScale = value; }
    }

    private FxCritEffect fxCritEffect;

    /// <summary>
    /// True only inside the window that ProcessResurrect opens. It stays false if no positive
    /// immortal time was ever set.
    /// </summary>
    protected bool IsImmortal
    {
        get { return immortalResurrectTimeEnd.HasValue && (Time.fixedTime < immortalResurrectTimeEnd.Value); }
    }

    /// <summary>
    /// Raised only through RaiseRunAwayEvent; the default no-op handler means raising it never
    /// needs a null check.
    /// </summary>
    public event Action<CommonUnitBehaviour> RanAwayFromBattleField = beh => { };
    /// <summary>
    /// Lazily cached bar height; 0 means it has not been looked up yet.
    /// </summary>
    private float spawnBarOffset;

    #endregion

    #region Public Properties
    public override CreatureInstance Creature
    {
        get { return creature; }
        // After each assignment, PositionChecker checks the unit against the clickable zone.
        protected set
        {
            creature = value;
            PositionChecker.CheckBehaviourInClicableZoneLocating(this);
        }
    }

    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return creature.Template.UnitId; }
    }

    public CreatureTemplate.CreatureType VisualType { get; set; }
    public UnitRandomizer Randomizer { get; protected set; }
    protected List<int> MeleeAttackClips { get; set; }

    protected UnitMover UnitMover
    {
        get { return unitMover; }
        set { unitMover = value; }
    }

    protected float ExtraMoveX { get; set; }

    /// <summary>
    /// The target is stored on the UnitMover, so the mover and this behaviour always see the same
    /// target.
    /// </summary>
    protected ICommonBehaviour Target
    {
        get { return unitMover.Target; }
        private set { unitMover.Target = value; }
    }

    protected bool IsAttackingMeleeTarget
    {
        get { return Targeter.IsAttackingMeleeTarget; }
        set { Targeter.IsAttackingMeleeTarget = value; }
    }

    public FxHealthBar HealthBar
    {
        get { return healthBar; }
    }

    public int SpawnLookDirectionX { get; protected set; }

    protected CreatureTemplate.CreatureType ResurrectFrom { get; set; }
    public UnitTargeter Targeter { get; private set; }
    /// <summary>
    /// Returns the live set: any delegate added here is summed into Aggression on every read.
    /// </summary>
    public HashSet<Func<int>> AggressionModifiers { get { return aggressionModifiers; } }

    #endregion
    #region Protected And Private Fields

    private UnitMover unitMover;
    private HashSet<Func<int>> agilityModifiers;
    private HashSet<Func<int>> aggressionModifiers;
    private List<ICommonBehaviour> aoeTargets;
    private Coroutine delayedFreezeDebuffCancel;
    /// <summary>
    /// Fixed-time end of post-resurrect immortality; null when none has been granted.
    /// </summary>
    private float? immortalResurrectTimeEnd;

    private TimelessWhileChecker mainCoroutineWhileChecker;
    #endregion

    #region Constructors

    /// <summary>
    /// Creates the collections and helpers that field initialisers and Awake don't. Targeter is
    /// created in Awake instead, so members that use it need Awake to have run.
    /// </summary>
    public CommonUnitBehaviour()
    {
        unitMover = new UnitMover();
        agilityModifiers = new HashSet<Func<int>>();
        aggressionModifiers = new HashSet<Func<int>>();
        aoeTargets = new List<ICommonBehaviour>();
        mainCoroutineWhileChecker = new TimelessWhileChecker();
    }

    #endregion

    #region Public Messages

    /// <summary>
    /// Stays 0 until a fatal hit with a nonzero direction arrives. It drives the explosion offset,
    /// the death pose and the corpse offset.
    /// </summary>
    public int FatalDamageDirectionX { get; private set; }

    public UnitTeam FatalDamageDealerTeam { get; private set; }

    public DamageType FatalDamageType { get; private set; }

    public int ResurrectCounter { get; private set; }

    public virtual bool CanBeFrozen { get { return true; } }

    /// <summary>
    /// `this == null` uses Unity's overloaded equality, which also reports a destroyed object as
    /// dead.
    /// </summary>
    public override bool IsDead
    {
        get { return creature.HealthPoints.IsEmpty || Disintegrated || this == null; }
    }


    protected virtual int ClipSpecial
    {
        get
        {
            return
                BattleUnit.GetClip(ClipData.HashSpecial);
        }
    }

    #endregion

    #region Unity Messages

    /// <summary>
    /// Kills the storm tweens first, so their callbacks stop moving a unit whose GameObject is
    /// being destroyed.
    /// </summary>
    public override void Destroy()
    {
        Creature.Speed.KillStormTween();
        TweenUtils.KillAndNull(ref pullByStormTween);
        Destroy(gameObject);
        base.Destroy();
    }

    /// <summary>
    /// Damage types missing from the template's Freeze map give no freeze.
    /// </summary>
    public override int GetAttackFreeze(DamageType damageType)
    {
        if (!creature.Template.Freeze.ContainsKey(damageType))
        {
            return 0;
        }

        return creature.Template.Freeze[damageType];
    }

    /// <summary>
    /// Only the first hit that leaves the unit dead records the fatal direction, type and
    /// dealer team. A zero direction means "not recorded yet", so a hit with dmgDirX of 0 leaves
    /// the slot open for the next hit. Every hit is still forwarded to the base class.
    /// </summary>
    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType,
        int dmgDirX, AttackOptions options)
    {
        // The subclasses apply this hit's damage before calling here, so IsDead already counts it
        // and the fatal fields are filled by the hit that empties the health.
        if (IsDead && (FatalDamageDirectionX == 0))
        {
            FatalDamageDirectionX = dmgDirX;
            FatalDamageType = dmgType;
            FatalDamageDealerTeam = dealer == null ? UnitTeam.None : dealer.Team;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }

    /// <summary>
    /// Guarded because GameController.Instance can already be gone during scene teardown.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
        }
    }

    /// <summary>
    /// Integer Random.Range excludes its maximum, so ExtraMoveX is a whole number from 0 to 8.
    /// </summary>
    protected virtual void Awake()
    {
        Targeter = new UnitTargeter();
        ExtraMoveX = UnityEngine.Random.Range(0, 9);
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Passes the current movement direction and the template's push resistance to the storm
    /// slowdown on the speed stat.
    /// </summary>
    protected void CheckSlowdownBySandstorm()
    {
        Creature.Speed.TrySlowdownByStorm(Targeter.MoveDirectionX, Creature.Template.PushInfo);
    }

    /// <summary>
    /// Uses healthBar, so CreateHealthBar must have run first.
    /// </summary>
    public void ApplyPoisonEffect()
    {
        BattleUnit.SetShieldEffects(true);
        healthBar.ChangeDefaultColor(Colors.PoisonColor);
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Sets the target.
    /// </summary>
    /// <returns>If target changed</returns>
    /// <param name="newTarget">New target.</param>
    protected virtual bool SetTarget(ICommonBehaviour newTarget)
    {
        if (newTarget != Target)
        {
            Target = newTarget;
            // Drops the melee-engaged flag, so the new target is not treated as already being
            // fought.
            IsAttackingMeleeTarget = false;
            return true;
        }

        return false;
    }

    protected void ClearTarget()
    {
        Target = null;
        IsAttackingMeleeTarget = false;
    }

    /// <summary>
    /// Ignores the target: each target of an AoE swing takes the same melee damage.
    /// </summary>
    private int GetDamageForTarget(ICommonBehaviour target)
    {
        return creature.MeleeDamage.Value;
    }

    /// <summary>
    /// Plays the resurrect clip and then moves the unit by its spawn shift. A spawn decal marks the
    /// old spot. While the clip plays, a positive ImmortalTimeAfterResurrectSeconds makes
    /// IsImmortal true.
    /// </summary>
    protected IEnumerator ProcessResurrect(int resClip)
    {
        var rez = BattleParams.Instance.ImmortalTimeAfterResurrectSeconds;
        if (rez > 0)
            immortalResurrectTimeEnd = Time.fixedTime + rez;

        BattleUnit.PlayClip(resClip);
        BattleUnit.SpriteScale = new Vector3(SpawnLookDirectionX, 1.0f, 1.0f);
        // Stops waiting early if the unit is killed during the clip.
        while (!IsDead && !BattleUnit.IsClipEnded)
        {
            yield return WaitFor.FixedUpdate;
        }

        var spawnInfo = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(VisualType);
        // Picks the after-spawn sprite whose name ends with the ResurrectFrom type name.
        var spawnSprite = spawnInfo.SpritesAfterSpawn.Find(o => o.name.EndsWith(ResurrectFrom.ToString()));
        GameController.Instance.CorpseManager.SpawnDecal(VisualType, CorpseManager.Decal.Spawn,
            XYZ, SpawnLookDirectionX, spawnSprite);
        // Shifts against the facing direction: SpawnShift 10 facing +1 moves x by -10.
        var posShift = Creature.Template.SpawnShift * -SpawnLookDirectionX;
        XYZ += new Vector3(posShift, 0, 0);
        ClearTarget();
    }

    protected IEnumerator CoIdle(int clip)
    {
        return CoIdle(clip, () => false);
    }

    /// <summary>
    /// Plays the idle clip up to IdleCount times. The stop condition is checked only after each
    /// full play.
    /// </summary>
    protected IEnumerator CoIdle(int clip, Func<bool> extraStopCondition)
    {
        if (!HaveIdle)
        {
            yield return WaitFor.FixedUpdate;
            yield break;
        }

        for (var i = 0; i < Creature.Template.IdleCount; i++)
        {
            // The nested enumerator is stepped by hand so that its yields pass through this
            // coroutine.
            var coIdle = CoPlayClipOnce(clip, null);

            while (coIdle.MoveNext())
            {
                yield return coIdle.Current;
            }

            if (IsDead || extraStopCondition())
            {
                break;
            }
        }
    }

    /// <summary>
    /// Waits until the clip ends or the unit dies. The clip's event delegate is cleared only if one
    /// was passed in.
    /// </summary>
    protected IEnumerator CoPlayClipOnce(int clip, BattleUnit.AnimationEventDelegate onEvent = null)
    {
        BattleUnit.PlayClip(clip, onEvent);

        while ((!IsDead) && (!BattleUnit.IsClipEnded))
        {
            yield return WaitFor.FixedUpdate;
        }

        if (onEvent != null)
            BattleUnit.ClearEventDelegate(clip);
    }

    /// <summary>
    /// The tween animates pullByStormDelta, and each tween step moves the unit by the increment
    /// since the last step.
    /// </summary>
    private Tween pullByStormTween;
    private float pullByStormDelta;

    /// <summary>
    /// Restarts the storm pull from zero. Frozen units, and units whose resisted distance is 0 or
    /// less, are not pulled. Each step subtracts the change in the value from x, so steps to 3 and
    /// then 5 move x by -3 and then -2. The total is -maxDelta: -8 over 0.2 s before resistance.
    /// OnKill nulls the field, so a later KillAndNull does nothing.
    /// </summary>
    public void PullByStorm()
    {
        TweenUtils.KillAndNull(ref pullByStormTween);
        pullByStormDelta = 0f;

        if (IsFrozen)
        {
            return;
        }

        float maxDelta = 8f;
        float duration = 0.2f;

        maxDelta = Creature.Template.PushInfo.ApplyResistTo(maxDelta);
        duration = Creature.Template.PushInfo.ApplyResistTo(duration);
        if (maxDelta <= 0f)
        {
            return;
        }

        pullByStormTween = DOTween
            .To(() => pullByStormDelta, v =>
            {
                float delta = v - pullByStormDelta;
                XYZ -= new Vector3(delta, 0f);
                pullByStormDelta = v;
            }, maxDelta, duration)
            .OnKill(() => { pullByStormTween = null; });
    }

    /// <summary>
    /// Rests when Aggression &lt;= a roll of 0 to 99, so the chance is (100 - Aggression)%. With
    /// Aggression 30, rolls of 30 to 99 rest, which is 70%. Aggression 100 never rests.
    /// </summary>
    protected virtual IEnumerator CoBeforeMeleeAttack(int clipWait)
    {
        if (CanRest && Aggression <= UnityEngine.Random.Range(0, 100))
        {
            var coIdle = CoDoActionBeforeAttack(clipWait);
            while (coIdle.MoveNext())
            {
                yield return coIdle.Current;
            }
        }
    }

    /// <summary>
    /// After the idle runs, keeps replaying the wait clip while Aggression is 0 (for example under
    /// the freeze debuff). It stops when Aggression rises or the unit dies.
    /// </summary>
    protected virtual IEnumerator CoDoActionBeforeAttack(int clipWait)
    {
        var coIdle = CoIdle(clipWait);
        while (coIdle.MoveNext())
        {
            yield return coIdle.Current;
        }

        if (IsDead)
        {
            yield break;
        }

        while (Aggression == 0)
        {
            coIdle = CoPlayClipOnce(clipWait);
            while (coIdle.MoveNext())
            {
                yield return coIdle.Current;
            }

            if (IsDead)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Returns false for a dead target. An AoE swing hits every target that Targeter lists and
    /// succeeds if any hit lands. Otherwise the single target must be inside the melee zone. The
    /// critical flag reaches AttackManager through the options callback.
    /// </summary>
    protected virtual bool Attack(bool isCritical)
    {
        if ((Target != null) && Target.IsDead)
        {
            return false;
        }

        var attackDone = false;
        var damageType = creature.MeleeDamage.Type;
        var isAoeAttack = (creature.Template.AoeRadius > 0) && Targeter.CanMeleeAoeAttackTarget(Target);
        var attackOptions = new Action<AttackOptions>(o =>
        {
            o[AttackOption.Critical] = isCritical;
        });
        // Fills the reused list before the AoE check, and only the AoE branch clears it
        // afterwards.
        Targeter.GetMeleeAoeTargets(aoeTargets);
        var directionX = Targeter.MoveDirectionX;

        if (isAoeAttack)
        {
            foreach (var target in aoeTargets)
            {
                var damage = GetDamageForTarget(target);
                var attackResult = AttackManager.DoAttack(this, target, damage, damageType, directionX, attackOptions);
                if (attackResult)
                {
                    attackDone = true;
                }
            }

            aoeTargets.Clear();
        }
        else
        {
            if (Target == null)
            {
                return false;
            }

            var isTargetInMeleeZone = Targeter.IsTargetInMeleeZone(Target);
            if (isTargetInMeleeZone)
            {
                var damage = GetDamageForTarget(Target);
                attackDone = AttackManager.DoAttack(this, Target, damage, damageType, directionX, attackOptions);
            }
        }

        return attackDone;
    }

    /// <summary>
    /// Collects the Melee clip plus Melee1, Melee2 and so on. A missing Melee1 is skipped, but the
    /// first missing index of 2 or more ends the scan. With Melee, Melee2 and Melee3 present, the
    /// scan stops at Melee4 and the list holds three clips.
    /// </summary>
    protected virtual void InitAnimationClips()
    {
        MeleeAttackClips = new List<int>();
        var clip = BattleUnit.GetClip(ClipData.HashMelee);
        if (clip != 0)
        {
            MeleeAttackClips.Add(clip);
        }

        for (var i = 1;; i++)
        {
            clip = BattleUnit.GetClip("Melee" + i);
            if (clip != 0)
            {
                MeleeAttackClips.Add(clip);
            }
            else if (i >= 2)
            {
                break;
            }
        }

        ClipMeleeCritical = BattleUnit.GetClip(ClipData.HashMeleeCritical);
    }

    /// <summary>
    /// Needs at least one melee clip; on an empty list the indexing throws.
    /// </summary>
    protected int GetRandomMeleeAttackClip()
    {
        return MeleeAttackClips[Random.Range(0, MeleeAttackClips.Count)];
    }

    #endregion

    #region Protected Spawning Methods

    /// <summary>
    /// Poison damage is recoloured. The text is jittered by -10 to 9 in x and 45 to 59 above the
    /// sprite offset in y. Critical hits are drawn at 1.5x scale.
    /// </summary>
    protected virtual void SpawnDamageText(int dmg, DamageType dmgType, bool isCritical, ICommonBehaviour dealer)
    {
        var txtObj = Instantiate(GameController.Instance.BattleEffects.FxDamageText);
        if (dmgType == DamageType.Poison)
        {
            txtObj.ChangeColor(Colors.PoisonColor);
        }

        txtObj.transform.position = XYZ + new Vector3(
            Random.Range(-10, 10),
            Random.Range(45, 60) + ApplySpriteOffsetY.Get(XYZ.z),
            -0.02f);
        txtObj.Init(dmg);

        if (isCritical)
        {
            txtObj.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        }
    }

    /// <summary>
    /// The crit effect is created once and parented to this unit with its offset, then respawned on
    /// later crits.
    /// </summary>
    protected void SpawnBloodSplashAndCritText(int directionX)
    {
        var bloodObj = Instantiate(GameController.Instance.BattleEffects.FxBloodSplash);
        bloodObj.transform.position = XYZ + new Vector3(
                                          UnityEngine.Random.Range(-2, 8),
                                          UnityEngine.Random.Range(41, 49) + ApplySpriteOffsetY.Get(XYZ.z),
                                          -0.01f);
        bloodObj.transform.localScale = new Vector3(directionX, 1, 1);

        if (fxCritEffect == null)
        {
            fxCritEffect = Instantiate(GameController.Instance.BattleEffects.FxCritEffext);
            fxCritEffect.transform.SetParent(transform, true);
            fxCritEffect.transform.localPosition = fxCritEffect.Offset;
        }

        fxCritEffect.Spawn();
    }

    /// <summary>
    /// Mirrored opposite to the damage direction, in the same way as SpawnSwatShot.
    /// </summary>
    protected void SpawnBloodShot(int directionX)
    {
        var bloodObj = Instantiate(GameController.Instance.BattleEffects.FxBloodShot);
        bloodObj.transform.localScale = new Vector3(-directionX, 1, 1);
        bloodObj.transform.position = XYZ + new Vector3(
                                          UnityEngine.Random.Range(-10, 10),
                                          UnityEngine.Random.Range(21, 29) + ApplySpriteOffsetY.Get(XYZ.z),
                                          -0.05f);
    }

    protected void SpawnSwatShot(int directionX)
    {
        var bloodObj = Instantiate(GameController.Instance.BattleEffects.FxSwatShot);
        bloodObj.transform.localScale = new Vector3(-directionX, 1, 1);
        bloodObj.transform.position = XYZ + new Vector3(
                                          UnityEngine.Random.Range(-10, 10),
                                          UnityEngine.Random.Range(21, 29) + ApplySpriteOffsetY.Get(XYZ.z),
                                          -0.05f);
    }

    /// <summary>
    /// Blood is parented under BloodHolder and placed with ApplyFixedSpriteOffsetY. With integer
    /// ranges, Death blood lands 5 to 9 in x and -12 to -9 in y. When its animation freezes, any
    /// ApplyParentByCategory on the blood is enabled.
    /// </summary>
    protected void SpawnBlood(int directionX, BloodType type)
    {
        var battleEffects = GameController.Instance.BattleEffects;
        FadingBattleFx prefab = null;
        float dx = 0;
        float dy = 0;

        var dz = -0.01f;
        var scaleX = -1f;

        switch (type)
        {
            case BloodType.Poison:
                prefab = battleEffects.FxPoisonBlood;
                dx = Random.Range(-2, 2);
                dy = Random.Range(13, 15);
                scaleX = -directionX;
                break;
            case BloodType.Death:
                prefab = battleEffects.FxDeathBlood;
                dx = Random.Range(5, 10);
                dy = Random.Range(-12, -8);
                scaleX = directionX;
                break;
            default:
                prefab = battleEffects.FxCommonBlood;
                dx = Random.Range(-22, 22);
                dy = Random.Range(21, 29);
                scaleX = -directionX;
                break;
        }

        var fxCommonBlood = Instantiate(prefab);
        fxCommonBlood.transform.SetParent(GameController.Instance.BloodHolder.transform, true);
        fxCommonBlood.transform.position = new Vector3(XYZ.x + dx, XYZ.y + ApplyFixedSpriteOffsetY.Get(XYZ.z) + dy,
                                                       dz + XYZ.z);
        fxCommonBlood.transform.localScale = new Vector3(scaleX, 1f, 1f);

        fxCommonBlood.AnimationHandler.AnimationFreeze += () =>
        {
            var pc = fxCommonBlood.gameObject.GetComponent<ApplyParentByCategory>();
            if (pc != null)
            {
                pc.enabled = true;
            }
        };
    }

    #endregion

    #region MoraleV2.IMoraleEntity implementation

    /// <summary>
    /// Method-group delegates to the same instance method compare equal. Applying twice therefore
    /// keeps one entry, and removal finds the stored delegate.
    /// </summary>
    void MoraleV2Manager.IMoraleEntity.ApplyMoraleDebuff(bool applyDebuff)
    {
        if (applyDebuff)
        {
            agilityModifiers.Add(MoralDebuffAgilityModifier);
            aggressionModifiers.Add(MoralDebuffAggressionModifier);
        }
        else
        {
            agilityModifiers.Remove(MoralDebuffAgilityModifier);
            aggressionModifiers.Remove(MoralDebuffAggressionModifier);
        }

        OnMoralDebuffApplied(applyDebuff);
    }

    int MoraleV2Manager.IMoraleEntity.MoralePosition
    {
        // Truncates the x position toward zero.
        get { return (int) XZ.x; }
    }

    int MoraleV2Manager.IMoraleEntity.MoraleInitial
    {
        get { return creature.Template.MoraleV2.InitialMoral; }
    }

    int MoraleV2Manager.IMoraleEntity.MoraleAura
    {
        get { return creature.Template.MoraleV2.BDMoral; }
    }

    int MoraleV2Manager.IMoraleEntity.MoraleAuraLeft
    {
        get
        {
            // A unit facing left, or with direction 0, projects its forward distance to the left.
            // With direction 0, both sides use the forward distance.
            return Targeter.MoveDirectionX <= 0
                ? creature.Template.MoraleV2.MoralDistanceForward
                : creature.Template.MoraleV2.MoralDistanceBack;
        }
    }

    int MoraleV2Manager.IMoraleEntity.MoraleAuraRight
    {
        get
        {
            return Targeter.MoveDirectionX >= 0
                ? creature.Template.MoraleV2.MoralDistanceForward
                : creature.Template.MoraleV2.MoralDistanceBack;
        }
    }

    bool MoraleV2Manager.IMoraleEntity.IsTeammatesDebuffer
    {
        get { return UnitsManager.IsTeammatesDebuffer(CreatureType); }
    }

    /// <summary>
    /// Adds the modifiers to the base value and clamps the sum to 0 to 100. Base 60 with a -15
    /// morale modifier gives 45. An active freeze debuff returns 0 before any modifier runs.
    /// </summary>
    public int Agility
    {
        get
        {
            if (FreezeDebuffActive) {
              return 0;
            }

            var agilityAppend = 0;
            foreach (var modifier in agilityModifiers)
            {
                agilityAppend += modifier();
            }

            var result = creature.Agility + agilityAppend;

            result = Mathf.Clamp(result, 0, 100);

            return result;
        }
    }

    public int Aggression
    {
        get
        {
            if (FreezeDebuffActive) {
              return 0;
            }

            var aggressionAppend = 0;
            foreach (var modifier in aggressionModifiers)
            {
                aggressionAppend += modifier();
            }

            var result = creature.Aggression + aggressionAppend;

            result = Mathf.Clamp(result, 0, 100);

            return result;
        }
    }

    /// <summary>
    /// The cast truncates toward zero: Agility 45 with a penalty of 0.25 gives -11.25, which
    /// becomes -11.
    /// </summary>
    private int MoralDebuffAgilityModifier()
    {
        return (int)-(creature.Agility * creature.Template.MoraleV2.AgilityPenalty);
    }

    private int MoralDebuffAggressionModifier()
    {
        return (int)-(creature.Aggression * creature.Template.MoraleV2.AggressionPenalty);
    }

    #endregion

    #region Private And Protected Methods

    /// <summary>
    /// The edge is chosen by facing: beyond 484 when moving right, beyond -482 when moving left.
    /// </summary>
    protected bool IsAwayFromBattlefield()
    {
        var myX = XYZ.x;
        if (Targeter.MoveDirectionX > 0)
        {
            return myX > 484f;
        }

        return myX < -482f;
    }

    protected void RaiseRunAwayEvent()
    {
        RanAwayFromBattleField(this);
    }

    protected bool IsEnemyBaseReached
    {
        get
        {
            // A unit moving left is heading for the left team's base, so it arrives once x reaches
            // that base's right edge.
            if (Targeter.MoveDirectionX < 0)
            {
                return XYZ.x <= GameController.Instance.LeftTeam.Base.Right;
            }

            return XYZ.x >= GameController.Instance.RightTeam.Base.Left;
        }
    }

    protected bool IsInsideOwnBase
    {
        get
        {
            // The mirror of IsEnemyBaseReached: a unit moving left starts from the right team's
            // base.
            if (Targeter.MoveDirectionX < 0)
            {
                return XYZ.x >= GameController.Instance.RightTeam.Base.Left;
            }

            return XYZ.x <= GameController.Instance.LeftTeam.Base.Right;
        }
    }

    /// <summary>
    /// A fire death disintegrates the unit by burning unless denied or already disintegrated. Die
    /// then gives rage, removes the collider, raises the kill event and unregisters the unit.
    /// Finally it may roll a small explosion, which can follow a fire disintegration.
    /// </summary>
    protected virtual void Die()
    {
        if (!DenyFireDisintegration && !Disintegrated && (FatalDamageType == DamageType.Fire))
        {
            MarkDisintegrated();
            BattleUnit.SetBurningDisintegation();
        }

        Randomizer.GiveRageOnDeath();
        Randomizer.UpdateVisualBonusEffect();

        if (BattleUnit != null)
        {
            BattleUnit.SetShieldEffects(false);
            BattleUnit.DestroyCollider();
        }

        Events.Instance.RaiseUnitKilled(this);
        GameController.Instance.UnitRegister.UnregisterUnit(this);

        SmallExplosionInfo explosionInfo;
        if (UnitsWithSmallExplosionDeath.TryGetValue(CreatureType, out explosionInfo))
        {
            if (UnityEngine.Random.Range(0, 100) < explosionInfo.Chance)
            {
                SmallExplosionDeath(CreatureType);
            }
        }
    }

    /// <summary>
    /// A spark replaces blood only for Range damage against a resistance of 0.5 or more.
    /// </summary>
    protected bool NeedSparkSpawn(DamageType dmgType)
    {
        var resist = GetResist(dmgType);
        return ((dmgType == DamageType.Range) && (resist >= 0.5f));
    }

    /// <summary>
    /// Range hits show a spark, or a shot effect plus blood. ImmortalBoss hits show only a spark,
    /// and every other type shows blood. Blood is skipped only for poison with zero damage. A dead
    /// unit always gets Death blood, even from poison. The dealer is read only on the Range path
    /// without a spark.
    /// </summary>
    protected void SpawnDamageEffect(ICommonBehaviour dealer, int damageDirX, int damageValue,
        DamageType dmgType, bool needSparkSpawn)
    {
        var bloodType = dmgType == DamageType.Poison ? BloodType.Poison : BloodType.None;

        var doSpawnBlood = false;

        if (dmgType == DamageType.Range)
        {
            if (needSparkSpawn)
            {
                SpawnSpark(damageDirX);
            }
            else
            {
                if ((dealer.CreatureType == CreatureTemplate.CreatureType.h_swat) && (dmgType == DamageType.Range))
                {
                    SpawnSwatShot(damageDirX);
                }
                else
                {
                    SpawnBloodShot(damageDirX);
                }
                doSpawnBlood = true;
            }
        }
        else if (dmgType == DamageType.ImmortalBoss)
        {
            SpawnSpark(damageDirX);
        }
        else
        {
            doSpawnBlood = true;
        }

        if (doSpawnBlood)
        {
            if (damageValue > 0 || bloodType == BloodType.None)
            {
                if (IsDead)
                {
                    bloodType = BloodType.Death;
                }

                SpawnBlood(damageDirX, bloodType);
            }
        }
    }

    private void SpawnSpark(int directionX)
    {
        var fxSparkObj = Instantiate(GameController.Instance.BattleEffects.FxBigSpark);
        fxSparkObj.transform.localScale = new Vector3(directionX, 1, 1);
        fxSparkObj.transform.position = XYZ + new Vector3(
                                            Random.Range(-2, 2),
                                            Random.Range(30, 40) + ApplySpriteOffsetY.Get(XYZ.z),
                                            -0.03f);
    }

    /// <summary>
    /// The collider diameter becomes both Width and Depth, so a radius of 12 gives 24 for each.
    /// </summary>
    public override void SpawnerInitialization(Spawner.SpawnInfo info)
    {
        base.SpawnerInitialization(info);
        VisualType = info.VisualType;
        ResurrectCounter = info.ResurrectCounter;

        float size = info.BattleUnit.CapsuleCollider.radius * 2;
        Width = size;
        Depth = size;
    }

    /// <summary>
    /// Creatures that ignore the fatal direction use their movement direction instead; both values
    /// are negated.
    /// </summary>
    public int PositionDirectionOffsetOnDeath
    {
        get
        {
            if (GameController.Instance.CorpseManager.UnitIgnoresFatalDamageDirection(VisualType))
            {
                return -Targeter.MoveDirectionX;
            }

            return -FatalDamageDirectionX;
        }
    }

    /// <summary>
    /// A lookup that returns 0 is not cached, so it is repeated on each read.
    /// </summary>
    protected float SpawnBarOffset
    {
        get
        {
            if (spawnBarOffset == 0)
            {
                var h = CreaturesOffsets.GetSpawnBarOffset(VisualType);
                return spawnBarOffset = h;
            }
            else
                return spawnBarOffset;
        }
        private set => spawnBarOffset = value;
    }

    public float UnitButtonOffset { get { return SpawnBarOffset + 15; } }

    /// <summary>
    /// ReferenceEquals skips Unity's null overload, so any bar assigned before still counts as
    /// existing. The bar's height comes from SpawnBarOffset, which must be nonzero. The bar keeps
    /// its local offset inside the sprite container, and in PvP it shows full health and may carry
    /// a badge.
    /// </summary>
    protected void CreateHealthBar()
    {
        if (!ReferenceEquals(healthBar, null))
        {
            return;
        }

        if (SpawnBarOffset == 0)
        {
            throw new System.InvalidOperationException("SpawnBarOffset is 0 for unit " + CreatureType);
        }

        healthBar = Instantiate(GameController.Instance.BattleEffects.FxHealthBar);
        healthBar.transform.SetParent(BattleUnit.SpriteContainer.transform, false);
        healthBar.transform.localPosition = new Vector3(0, SpawnBarOffset, -0.01f);
        healthBar.Init(Creature.HealthPoints,
            CreatureType == CreatureTemplate.CreatureType.z_cephalopoda,
            Team == UnitTeam.Left && GameController.Settings.Mode == GameController.Mode.PvP);
        healthBar.ShowHealthWhenFull = (GameController.Settings.Mode == GameController.Mode.PvP);

        if ((GameController.Settings.Mode == GameController.Mode.PvP) && (UnitsManager.IsHumanPerson(CreatureType)))
        {
            healthBar.CreatePVPBadge(CreatureType, Team);
        }
    }

    /// <summary>
    /// Marks this unit disintegrated and picks the new unit's team by game mode. It spawns the new
    /// creature at the same x and z (z plus offsetZ), with the same facing and resurrect count and
    /// without a corpse. It then raises Died and destroys this unit.
    /// </summary>
    public void ConvertTo(CreatureTemplate.CreatureType unitId, float offsetZ = 0f)
    {
        MarkDisintegrated();
        UnitTeam team;

        switch (GameController.Settings.Mode)
        {
            case GameController.Mode.Campaign:
                team = CorpseManager.GetSpawnTeamCampaignMission(unitId);
                break;
            case GameController.Mode.PvP:
                team = CorpseManager.GetSpawnTeamPVPMission(unitId, Team);
                break;
            case GameController.Mode.WallMart:
            case GameController.Mode.Xmas:
            case GameController.Mode.Rage:
                team = CorpseManager.GetSpawnTeamCommonMission(unitId);
                break;
            case GameController.Mode.CornFarm:
                team = CorpseManager.GetSpawnTeamBanditsMission(unitId);
                break;
            default:
                team = UnitTeam.None;
                break;
        }

        GameController.Instance.GetTeam(team).Spawner
            .SpawnUnit(
                unitId,
                XZ.x,
                XZ.y + offsetZ,
                directionX: Targeter.MoveDirectionX,
                teamColor: Colors.DefaultUnitColor,
                convertedFrom: CreatureType,
                resurrectCounter: ResurrectCounter,
                needCorpse: false,
                fakeResurrectAnim: false,
                randomBonus: UnitRandomizer.Bonus.None);

        RaiseDied();
        Destroy();
    }

    /// <summary>
    /// A unit that has not disintegrated may be converted instead of dying normally. Otherwise the
    /// death clip plays in the mirrored pose, the completion hook runs, and Died is raised. A clip
    /// of 0 skips straight to Died.
    /// </summary>
    protected IEnumerator CoDie(int clipDeath)
    {
        if (!Disintegrated)
        {
            var conversionRule = BattleParams.Instance.DeadConversion.TryConvert(creature.Template.UnitId);
            if (conversionRule != CreatureTemplate.CreatureType.None)
            {
                ConvertTo(conversionRule);
                yield break;
            }
        }

        if (clipDeath != 0)
        {
            BattleUnit.SpriteScale = GetDieAnimationScaleX();
            BattleUnit.PlayClip(clipDeath, OnDieAnimEvent);

            while (!BattleUnit.IsClipEnded)
            {
                yield return WaitFor.FixedUpdate;
            }

            OnDieAnimationComplete();
            BattleUnit.ClearEventDelegate(clipDeath);
        }

        RaiseDied();
    }

    /// <summary>
    /// Looks the type up directly, so it throws for types that are not in the table. The explosion
    /// is shifted by the fatal direction: OffsetX 38 with direction -1 spawns it at x - 38. It is
    /// marking the unit disintegrated here that stops CoDie from converting it.
    /// </summary>
    protected void SmallExplosionDeath(CreatureTemplate.CreatureType creature)
    {
        if (BattleUnit != null)
        {
            BattleUnit.StopAllMoraleIndications();
        }

        var offset = new Vector3(FatalDamageDirectionX * UnitsWithSmallExplosionDeath[creature].OffsetX, 0, 0);
        GameController.Instance.AoeTemplates.Spawn(UnitsWithSmallExplosionDeath[creature].Template, XYZ + offset);
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.SmallExplosion(BattleUnit.AudioSource); });

        MarkDisintegrated();

        if (!DenyFireDisintegration && (UnitsWithSmallExplosionDeath[creature].BurningDisintegration))
        {
            BattleUnit.SetBurningDisintegation();
        }
    }

    /// <summary>
    /// Mirrors the sprite against the fatal hit's direction.
    /// </summary>
    protected virtual Vector3 GetDieAnimationScaleX()
    {
        return new Vector3(-FatalDamageDirectionX, 1, 1);
    }

    /// <summary>
    /// The label is passed as a lambda, so the string is built only when the checker asks for it.
    /// </summary>
    protected void CheckTimelessWhileInMainCoroutine()
    {
        mainCoroutineWhileChecker.CheckTimelessWhile(() => CreatureType + " " + GetType());
    }

    /// <summary>
    /// The start of a freeze cancels any pending debuff timer and leaves the debuff flag as it is.
    /// The end of a freeze does nothing if a timer is already running. Otherwise it applies the
    /// debuff unless the unit resists it, and starts the timer only for a living unit, so a dead
    /// unit keeps the flag.
    /// </summary>
    public override void SetFreezeEffect(bool isFreezeActive)
    {
        base.SetFreezeEffect(isFreezeActive);

        if (isFreezeActive)
        {
            if (delayedFreezeDebuffCancel != null)
            {
                StopCoroutine(delayedFreezeDebuffCancel);
                delayedFreezeDebuffCancel = null;
            }
        }
        else
        {
            if (delayedFreezeDebuffCancel != null)
            {
                return;
            }

            if (!HaveResistForFreezeDebuff)
            {
                FreezeDebuffActive = true;
                FreezeDebuffActiveChanged();
            }

            if (!IsDead)
            {
                delayedFreezeDebuffCancel = StartCoroutine(DelayedFreezeDebuffCancel());
            }
        }
    }

    /// <summary>
    /// Polls fixed time until UnitFreezeDebuffTime has passed. It raises the change event only if
    /// the debuff is still set, then clears its own handle.
    /// </summary>
    private IEnumerator DelayedFreezeDebuffCancel()
    {
        var debuffTime = BattleParams.Instance.UnitFreezeDebuffTime;
        var timeAtCancel = Time.fixedTime + debuffTime;
        while (Time.fixedTime < timeAtCancel)
        {
            yield return WaitFor.FixedUpdate;
        }

        if (FreezeDebuffActive)
        {
            FreezeDebuffActive = false;
            FreezeDebuffActiveChanged();
        }
        delayedFreezeDebuffCancel = null;
    }

    /// <summary>
    /// Empty hook that subclasses override; called after the morale modifiers change.
    /// </summary>
    protected virtual void OnMoralDebuffApplied(bool debuffApplied)
    {
    }

    protected virtual void OnDieAnimEvent()
    {
    }

    protected virtual void OnDieAnimationComplete()
    {
    }

    protected virtual void ResurrectActions()
    {
    }

    #endregion
    /// <summary>
    /// Throws for any subclass that doesn't override it.
    /// </summary>
    public virtual IEnumerable<ICommonBehaviour> GetTargets()
    {
        throw new Exception("GetTargets() is not implemented for " + Creature.Template.UnitId);
    }
}
