/*
 * A placed turret unit. Init builds its damage, ammo and health from upgrade values, sets up
 * targeting and sounds, then starts CoStates. CoStates plays the spawn clip and then loops until
 * death: find a target, aim, fire until the ammo cage is empty, show jamming effects, damage
 * itself, and reload under an overheat tween. With no target it plays the idle clip instead. Shots
 * are not fired by CoShoot; they come from animation events raised during the "Fire" clip.
 * Attacked starts CoDie when a hit kills the turret, and CoDie picks the self-inflicted or the
 * exploding death.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TurretBehaviour : CommonBaseBehaviour, NoiseManager.INoiseEntity {
    private Int32 debugBulletsSpawned;
    private Single particlesDefaultAlpha;
    private Single rechargeTime;
    private Single overheatFadeOutTime;
    private Single overheatDelayTime;
    private const Single OverheatFadeInTime = 0.1f;
    private Sequence overheatTween;
    private FxDamageText debugDmgText;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private BoxCollider boxCollider;
    [SerializeField]
    private AnimationEventHandler animationEventHandler;
    [SerializeField]
    private SpriteRenderer overheatSprite;
    [SerializeField]
    private FxBlackSmoke overheatSmoke;
    [SerializeField]
    private SoundList shootSoundList;
    [SerializeField]
    private Sprite afterDeath;
    [SerializeField]
    private Sprite afterSuicide;
    private TimelessWhileChecker coStatesWhileChecker = new TimelessWhileChecker();
    private UnitShootingUtils shootingUtils = new UnitShootingUtils();

    private UnitTargeter Targeter { get; set; }
    private ICommonBehaviour Target { get; set; }

    public NoiseManager.NoiseEmitter NoiseEmitter { get; set; }

    public override CreatureTemplate.CreatureType CreatureType {
        get { return CreatureTemplate.CreatureType.item_turret; }
    }

    protected override void Awake() {
        base.Awake();
        
        // The collider's extents are half-sizes, so an x-extent of 10 gives a Width of 20.
        Width = boxCollider.bounds.extents.x * 2;
        Depth = boxCollider.bounds.extents.z * 2;

        Targeter = new UnitTargeter();

        // Animation events from the turret's clips arrive here, and OnAnimationEvent turns those
        // raised during "Fire" into shots.
        animationEventHandler.AnimationEvent = OnAnimationEvent;
    }

    public override void Init(UnitTeam team) {
        base.Init(team);

        Creature = new CreatureInstance(
            UnitsManager.Instance.GetCreature(CreatureType), UnitUpgradeManager.Instance.GetBonusBattle(CreatureType),
            natural: false
        );
        Type = UnitType.Support;

        // Weapon `Damage` (non-max `HealthPoints.Amount`)
        Creature.Weapon.Damage.Value = Mathf.RoundToInt(BattleItemUpgradeManager.Instance.GetParameterValue(
            CreatureType, BattleItemUpgradeManager.UpgradeType.TurretDamage
        ));

        // `AmmoCage` (equivalent to upgrade's Ammo "Volume" or "Capacity" in UI)
        int ammo = Mathf.RoundToInt(BattleItemUpgradeManager.Instance.GetParameterValue(
            CreatureType, BattleItemUpgradeManager.UpgradeType.TurretAmmo
        ));
        Creature.Weapon.Cage = new AmmoCage(ammo);
        if (Settings.Instance.LocalSave.IsDebugEffectsOn) DebugText(ammo.ToString()); // * DEBUG

        // `HealthPoints`
        int health = (int)BattleItemUpgradeManager.Instance.GetParameterValue(
            CreatureType, BattleItemUpgradeManager.UpgradeType.TurretHealth
        );
        // A cast truncates rather than rounds, unlike damage and ammo, so an upgrade value of 99.7
        // gives 99 HP.
        HealthPoints = new HealthPoints(health);
        HealthBar.Init(HealthPoints); // could have done in `BaseBattleBehaviour.Init(params)`

        // Init `Overheat`
        particlesDefaultAlpha = overheatSmoke.StartColor.a;

        // Init `AudioSource` and sounds. `shootSoundList` is public, so can be changed from the inspector when needed.
        AudioSource = gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetMasterMixerGroupToSource(AudioSource); // set mixer - apply master volume setting
        shootSoundList.Init(SoundManager.Instance.PlaySound); // the most important - apply sfx volume setting

        Targeter.Init(Spawner.TeamToDir(team), this, Targeter.GetHumanTargets(), false, 
            Creature.Template.AoeRadius, Creature.Template.AoeHalfRadiusZ);
        shootingUtils.Init(Targeter, GetBulletSpawnPos, 
            Creature.Weapon.RangeRadius, Creature.Weapon.ShootAngle);

        // Init `rechargeTime` and `overheat` durations
        rechargeTime = BattleParams.Instance.TurretRechargeTime;
        // For a rechargeTime of 2, fade-out is 0.5 and the delay is 2 − 0.1 − 0.5 = 1.4. The
        // tween's fade-in, hold and fade-out then add up to rechargeTime. The delay stays
        // non-negative only when rechargeTime is at least about 0.134.
        overheatFadeOutTime = rechargeTime / 4;
        overheatDelayTime = rechargeTime - OverheatFadeInTime - overheatFadeOutTime;
        
        GameController.Instance.UnitRegister.RegisterUnit(this);

        // The state loop starts last because every step reads the creature, weapon, health and
        // targeter set up above.
        StartCoroutine(CoStates());
    }

    private IEnumerator CoStates() {
        // This coroutine and each sub-coroutine throw if started on a dead turret, which is why
        // every yield below is guarded by an IsDead check.
        if (IsDead) throw new Exception("Turret.CoStates(): IsDead is true.");

        yield return CoSpawn();

        while (!IsDead) {
            coStatesWhileChecker.CheckTimelessWhile(() => CreatureType + " " + GetType()); // * DEBUG

            // try to detect new target if no target or if `Target.IsDead`
            if (Target != null && Target.IsDead) Target = null;
            Target = Targeter.FindBestDistTargetForRangedHumanAttacker(Target, shootingUtils.TargetFilterCanMiss);

            if (Target != null) {
                // shoot the target
                if (!IsDead) yield return CoAim();
                if (!IsDead) yield return CoShoot();
                if (!IsDead) {
                    // jamming
                    var spark = Instantiate(GameController.Instance.BattleEffects.FxBigSpark);
                    spark.transform.position = animator.transform.position + new Vector3(11, 31, -0.02f);
                    spark.transform.localScale = new Vector3(Targeter.MoveDirectionX, 1, 1);

                    var crack = Instantiate(GameController.Instance.BattleEffects.FxCrack);
                    crack.transform.position = animator.transform.position + new Vector3(11, 31, -0.03f);
                    FxDamageText.GetHideTween(crack.transform, () => crack.color, x => crack.color = x)
                        .OnComplete(() => Destroy(crack.gameObject));

                    // deal damage to self when reloading
                    AttackManager.DoAttack(this, this, BattleParams.Instance.TurretOnReloadDamage, DamageType.Melee,
                        -Targeter.MoveDirectionX);

                    // reload
                    if (!IsDead) yield return CoReload();
                }
            }
            else {
                // `Target` not seen: idle a while and then try to detect new target
                yield return CoIdle();
            }
        }
    }

    // calculates correct `bulletSpawnPos`
    // take into account `Weapon.OffsetX` and current `Targeter.MoveDirectionX`
    private Vector2 GetBulletSpawnPos() {
        // With an OffsetX of 12 and the turret facing left (MoveDirectionX −1), bullets start 12
        // units left of XZ.
        return XZ + new Vector2(Creature.Weapon.OffsetX * Targeter.MoveDirectionX, 0);
    }

    private Boolean IsClipEnded(String clipName) {
        var st = animator.GetCurrentAnimatorStateInfo(0);
        // Both checks are needed: the current state must be the named clip and it must have played
        // to its end, since normalizedTime reaches 1 at the end of the first pass.
        return st.normalizedTime >= 1 && st.IsName(clipName);
    }

    private IEnumerator CoAim() {
        if (IsDead) throw new Exception("Turret.CoAim(): IsDead = true.");

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayTurretDetect(this.AudioSource));
        animator.Play("Aim", 0, 0.0001f);
        while (!IsDead && !IsClipEnded("Aim")) yield return WaitFor.FixedUpdate;
    }

    private IEnumerator CoShoot() {
        if (IsDead) throw new Exception("Turret.CoShoot(): IsDead = true.");

        // Smoke fades in over 2 seconds while firing; the overheat tween fades it back out during
        // reload.
        overheatSmoke.TweenParticlesAlpha(0, particlesDefaultAlpha, 2);

        // The Fire clip restarts on each pass of the outer loop. CoShoot ends once the cage cannot
        // spend one more round, so the number of shots equals the ammo loaded.
        while (!IsDead) {
            animator.Play("Fire", 0, 0.0001f);
            do {
                if (IsDead || !Creature.Weapon.Cage.CanSpendAmmo(1)) yield break;
                yield return WaitFor.FixedUpdate;
            } while (!IsClipEnded("Fire"));
        }
    }

    private IEnumerator CoReload() {
        if (IsDead) throw new Exception("Turret.CoReload(): IsDead is true.");

        // start `overheat` tween
        TweenUtils.KillAndNull(ref overheatTween);
        overheatTween = DOTween.Sequence();
        overheatTween.Append(DOTween.ToAlpha(() => overheatSprite.color, c => overheatSprite.color = c,
            1, OverheatFadeInTime));
        overheatTween.AppendInterval(overheatDelayTime);
        overheatTween.AppendCallback(() => {
            overheatSmoke.TweenParticlesAlpha(particlesDefaultAlpha, 0,
                overheatFadeOutTime);
        });
        overheatTween.Append(DOTween.ToAlpha(
            () => overheatSprite.color,
            c => overheatSprite.color = c,
            0,
            overheatFadeOutTime
        ));
        // Clearing the field when the tween is killed keeps later KillAndNull calls from acting on
        // a finished sequence.
        overheatTween.OnKill(() => overheatTween = null);

        // wait
        var endTime = Time.fixedTime + rechargeTime;
        // Each CoCooldownIdle pass plays at most one idle clip and stops at endTime, so the loop
        // restarts idling until rechargeTime has passed.
        while (!IsDead && Time.fixedTime < endTime) {
            yield return CoCooldownIdle(endTime);
        }

        debugBulletsSpawned = 0;
        Creature.Weapon.Cage.Reload(Creature.Weapon.Cage.AmmoOnReload);
    }

    private IEnumerator CoCooldownIdle(Single cooldownEnd) {
        if (IsDead) throw new Exception("Turret.CoCooldownIdle(): IsDead is true.");

        var idleCoroutine = CoIdle();
        // Stepping CoIdle by hand lets the dead and deadline checks run between its yields, so the
        // wait can end mid-clip.
        while (!IsDead && Time.fixedTime < cooldownEnd && idleCoroutine.MoveNext()) {
            yield return idleCoroutine.Current;
        }
    }

    private void OnAnimationEvent() {
        if (IsDead) return;
        var hash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        // Only events raised while the Fire state plays produce a shot; the IsDead check above
        // stops shots after death.
        if (hash == ClipData.HashFire) Fire();
    }

    private void Fire() {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.WeaponShoot(null, Creature.Weapon.Type, shootSoundList));

        // spend ammo
        Creature.Weapon.Cage.SpendAmmo(1);

        debugBulletsSpawned++;
        if (Settings.Instance.LocalSave.IsDebugEffectsOn) DebugText(debugBulletsSpawned.ToString());

        // One shot spends one round but spawns Charges bullets, so 3 charges give three bullets
        // for a single ammo.
        for (var i = 0; i < Creature.Weapon.Charges; i++) {
            SpawnBullet();
        }

        // The emitter is read into a local once, so the null check and the call use the same
        // value.
        var noiseEmitter = NoiseEmitter;
        if (noiseEmitter != null) noiseEmitter.EmitNoise(Creature.Weapon.WeaponNoise);
    }

    private void SpawnBullet() {
        Vector2 bulletSpawnPos = GetBulletSpawnPos();

        Bullet bullet = Instantiate(GameController.Instance.Bullet);
        bullet.transform.position = new Vector3(bulletSpawnPos.x, 0, bulletSpawnPos.y);
        bullet.Init(this, Creature.Weapon,
            transform.position,
            Creature.Weapon.ShootAngle,
            gameObject.layer,
            Targeter.MoveDirectionX, Team);
    }

    private void DebugText(String msg) {
        // remove debug text from previous time (separate texts are hard to evaluate)
        if (debugDmgText != null) Destroy(debugDmgText.gameObject);

        debugDmgText = Instantiate(GameController.Instance.BattleEffects.FxDamageText);
        var pos = animator.transform.position;
        debugDmgText.transform.position = new Vector3(pos.x, pos.y + 50, pos.z - 0.02f);
        debugDmgText.Init(msg, true);
    }

    private IEnumerator CoSpawn() {
        if (IsDead) throw new Exception("Turret.CoSpawn(): IsDead is true.");

        animator.Play("Spawn", 0, 0.0001f);
        while (!IsDead && !IsClipEnded("Spawn")) yield return WaitFor.FixedUpdate;

        // The collider is enabled only after the spawn clip ends, and only if the turret is still
        // alive.
        if (IsDead) yield break;

        GameController.Instance.UnitRegister.RegisterUnit(this);

        boxCollider.enabled = true;
    }

    private IEnumerator CoIdle() {
        if (IsDead) throw new Exception("Turret.CoIdle(): IsDead is true.");

        animator.Play("Idle", 0, 0.0001f);
        while (!IsDead && !IsClipEnded("Idle")) yield return WaitFor.FixedUpdate;
    }

    public override Boolean Attacked(ICommonBehaviour dealer, Int32 damage, DamageType dmgType, Int32 dmgDirX,
        AttackOptions options)
    {
        // A dead turret ignores further hits and reports not killed, so CoDie cannot be started
        // twice.
        if (IsDead) return false;

        Boolean killed = CommonAttacked(dealer, damage, dmgType, dmgDirX, options);
        // The argument is false only when the turret is its own dealer, as with the reload damage.
        // Any other dealer, including a null one, gives true, which leads to the explosion, the
        // "Death" clip and the afterDeath decal.
        if (killed) StartCoroutine(CoDie(dealer as TurretBehaviour != this));

        base.Attacked(dealer, damage, dmgType, dmgDirX, options);
        return killed;
    }

    private IEnumerator CoDie(Boolean explode) {
        // The overheat glow is stopped and hidden so it does not keep playing over the death clip.
        TweenUtils.KillAndNull(ref overheatTween);
        overheatSprite.SetAlpha(0);

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.ObjectExplosion(this.AudioSource));
        
        var clip = "Suicide";
        var afterClip = afterSuicide;
        if (explode) {
            GameController.Instance.AoeTemplates.Spawn(Aoe.Template.SmallFireExplosion, XYZ);
            clip = "Death";
            afterClip = afterDeath;
        }

        // This local shadows the serialized field, and the collider is disabled as soon as dying
        // begins.
        var boxCollider = GetComponent<BoxCollider>();
        if (boxCollider != null) boxCollider.enabled = false;

        animator.Play(clip, 0, 0.0001f);
        while (!IsClipEnded(clip)) yield return WaitFor.FixedUpdate;

        var localPos = animator.transform.localPosition;
        // The decal is placed at the turret's position and facing, using the animator's local
        // offset.
        GameController.Instance.CorpseManager.SpawnDecal(afterClip, XYZ, Targeter.MoveDirectionX, localPos);

        Destroy();
    }

    private void OnDisable() {
        // Unregistering is skipped when no GameController instance exists.
        if (GameController.Instance != null) {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
        }
    }
}
