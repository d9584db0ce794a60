/*
 * Runs a gunner unit that stays hidden in a bus and appears through its top door to shoot, driven
 * by one coroutine state machine. CoStates looks up the coroutine registered for the current
 * AnimState, runs it to completion, then switches to whatever nextState that coroutine left
 * behind. Hidden waits until the bus driver object is inactive, then picks a minigun burst, a
 * grenade throw or automatic fire, using flags set by OnSpecialActivated and targets from
 * Targeter. Taps reach the unit through DoManualShoot as a short-lived UserCommand, and each
 * firing path spends or drains rage through the WaterManager. InitBill must run first, since it
 * wires the bus parts, events, state table and command-expiry coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityRandom = UnityEngine.Random;

public class BillBehaviour : HumanRangeBehaviour
{
    /// <summary>
    /// One pending tap, stamped with both the Update and FixedUpdate counters at the moment it was
    /// issued so CoExpireUserCommands can age it.
    /// </summary>
    private struct UserCommand
    {
        public UserCommand(CommandEnum cmd, int tick, int fixedTick, Vector2 worldXZ)
        {
            Command = cmd;
            Tick = tick;
            FixedTick = fixedTick;
            WorldXZ = worldXZ;
        }

        /// <summary>
        /// The default struct value, whose Command is None, marks that no tap is pending.
        /// </summary>
        public static readonly UserCommand Empty = new UserCommand();

        public CommandEnum Command { get; private set; }
        public int Tick { get; private set; }
        public int FixedTick { get; private set; }
        public Vector2 WorldXZ { get; private set; }

        public enum CommandEnum
        {
            None,
            TapShoot
        }
    }

    /// <summary>
    /// Explicit values matter because CoStates and StateDefinition compare states as ints. None (0)
    /// is also the default of nextState, which CoStates treats as an error.
    /// </summary>
    private enum AnimState
    {
        None = 0,
        Hidden = 1,
        AppearingDefault = 2,
        IdleAndFireDefault = 3,
        IdleAndFireAuto = 4,
        HidingDefault = 5,
        AppearingMinigun = 6,
        FireMinigun = 7,
        HidingMinigun = 8,
        AppearingGrenade = 9,
        ThrowGrenade = 10,
        HidingGrenade = 11,
        Finish = 12
    }

    /// <summary>
    /// Seconds of fixed time that automatic mode may go without any target before it hides again.
    /// </summary>
    private const float AwaitingTime = 3f;

    private UserCommand currentUserCommand = UserCommand.Empty;

    private AnimState animState = AnimState.Hidden;

    /// <summary>
    /// Written by each state coroutine before it returns and read by CoStates to pick the next
    /// state.
    /// </summary>
    private AnimState nextState;

    private List<StateDefinition> stateDefinitions;

    public bool DidFire { get; private set; }

    private SpriteRenderer billSprite;

    private Vector3 grenadePosition = Vector3.zero;

    private WaterManager resourceManager;
    private FxBusDamage minigunFx;

    private DriverMoveFromBus driver;

    private BattleBus bus;

    private int clipAppearDefault;
    private int clipAppearMinigun;
    private int clipAppearGrenade;
    private int clipDisappearDefault;
    private int clipDisappearMinigun;
    private int clipDisappearGrenade;
    private int clipFireManual;
    private int clipFireAuto;
    private int clipFireMinigun;
    private int clipThrowGrenade;

    /// <summary>
    /// Counted separately in Update and FixedUpdate so a tap expires only after both loops have
    /// advanced.
    /// </summary>
    private int tick;
    private int fixedTick;

    private bool isBattleEnded;
    private bool isMinigunRequested;
    private bool isGrenadeRequested;

    /// <summary>
    /// The minigun clip serves as the fire clip, and UpdateState_FireMinigun plays it through this
    /// property.
    /// </summary>
    protected override int ClipFire { get { return clipFireMinigun; } }

    private const float MinigunMissAreaX = 100;

    /// <summary>
    /// Places an impact effect on the line from the shooter through the target. alpha is half the
    /// target height plus a random 41 to 48 (the int Range excludes 49), divided by the shooter
    /// height. The ground y comes from ApplySpriteOffsetY for the chosen z.
    /// </summary>
    private static void SpawnBulletHit(Vector3 shooterPos, Vector3 targetPos)
    {
        float alpha = 0.5f * (targetPos.y + UnityRandom.Range(41, 49)) / shooterPos.y;

        float x = GetCoord(shooterPos.x, targetPos.x, alpha);
        float z = GetCoord(shooterPos.z, targetPos.z, alpha);
        float y = ApplySpriteOffsetY.Get(z);

        var pos = new Vector3(x, y, z);
        Instantiate(GameController.Instance.BattleEffects.FxBulletHit, pos, Quaternion.identity);
    }

    /// <summary>
    /// Solves for the point where alpha is the ratio of distances. With alpha 0 it returns the
    /// target. With shooter 0, target 100 and alpha 0.5 it gives (0 - 100) / -0.5 = 200, past the
    /// target.
    /// </summary>
    private static float GetCoord(float shooterCoord, float targetCoord, float alpha)
    {
        return (shooterCoord * alpha - targetCoord) / (alpha - 1);
    }

    /// <summary>
    /// The bus supplies the minigun effect and the driver whose active state keeps the unit hidden.
    /// CreateStateDefinitions runs before InitHuman, and right after InitHuman the unit is removed
    /// from UnitRegister.
    /// </summary>
    public void InitBill(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit, BattleBus bus, WaterManager waterManager)
    {
        this.bus = bus;
        this.minigunFx = bus.MinigunFx;
        this.driver = bus.DriverMoveFromBus;
        this.resourceManager = waterManager;

        GameController.Instance.BattleEnded += OnBattleEnded;

        SoundManager.Instance.AddBattleAudioChecker(battleUnit.AudioSource, CheckAudioSourcePause);

        CreateStateDefinitions();

        var spawnInfo = new Spawner.SpawnInfo
        {
            Team = team,
            RealType = humanType,
            BattleUnit = battleUnit,
            SpawnLookDirectionX = 1
        };

        InitHuman(spawnInfo);

        this.billSprite = BattleUnit.Animator.GetComponent<SpriteRenderer>();

        GameController.Instance.UnitRegister.UnregisterUnit(this);

        XRayManager.Instance.SpecialActivated += OnSpecialActivated;

        // Started here so pending taps begin ageing for the whole life of the unit.
        StartCoroutine(CoExpireUserCommands());
    }

    /// <summary>
    /// The base clips load first, then the ten clip ids this unit switches between by state and
    /// weapon.
    /// </summary>
    protected override void InitAnimationClips()
    {
        base.InitAnimationClips();

        clipAppearDefault = this.BattleUnit.GetClip(ClipData.HashAppearDefault);
        clipAppearMinigun = this.BattleUnit.GetClip(ClipData.HashAppearMinigun);
        clipAppearGrenade = this.BattleUnit.GetClip(ClipData.HashAppearGrenade);
        clipDisappearDefault = this.BattleUnit.GetClip(ClipData.HashDisappearDefault);
        clipDisappearMinigun = this.BattleUnit.GetClip(ClipData.HashDisappearMinigun);
        clipDisappearGrenade = this.BattleUnit.GetClip(ClipData.HashDisappearGrenade);
        clipFireManual = this.BattleUnit.GetClip(ClipData.HashFireManual);
        clipFireAuto = this.BattleUnit.GetClip(ClipData.HashFireDefault);
        clipFireMinigun = this.BattleUnit.GetClip(ClipData.HashFireMinigun);
        clipThrowGrenade = this.BattleUnit.GetClip(ClipData.HashThrowGrenade);
    }

    /// <summary>
    /// Maps each state to its coroutine. CoStates finds entries by state, so a state with no entry
    /// here makes Find return no definition.
    /// </summary>
    private void CreateStateDefinitions()
    {
        stateDefinitions = new List<StateDefinition>
        {
            new StateDefinition((int) AnimState.Hidden, UpdateState_Hidden),

            new StateDefinition((int) AnimState.AppearingDefault, UpdateState_AppearingDefault),
            new StateDefinition((int)AnimState.IdleAndFireAuto, UpdateState_IdleAndFireAuto),
            new StateDefinition((int) AnimState.HidingDefault, UpdateState_HidingDefault),

            new StateDefinition((int) AnimState.AppearingMinigun, UpdateState_AppearingMinigun),
            new StateDefinition((int) AnimState.FireMinigun, UpdateState_FireMinigun),
            new StateDefinition((int) AnimState.HidingMinigun, UpdateState_HidingMinigun),

            new StateDefinition((int) AnimState.ThrowGrenade, UpdateState_ThrowGrenade),
            new StateDefinition((int) AnimState.AppearingGrenade, UpdateState_AppearingGrenade),
            new StateDefinition((int) AnimState.HidingGrenade, UpdateState_HidingGrenade)
        };
    }

    /// <summary>
    /// Each loop runs one state coroutine to its end. The chosen nextState is then checked: None
    /// throws, Finish ends the machine, and anything else becomes animState after OnStateChange.
    /// </summary>
    protected override IEnumerator CoStates()
    {
        animState = AnimState.Hidden;
        while (true)
        {
            var d = stateDefinitions.Find(x => x.State == (int)animState);
            yield return d.Coroutine();

            if (nextState == AnimState.None)
                throw new Exception("nextState is None");

            if (nextState == AnimState.Finish) break;

            OnStateChange(animState, nextState);
            animState = nextState;
        }
    }

    private void OnStateChange(AnimState oldState, AnimState newState)
    {
    }

    /// <summary>
    /// Clears the grenade request first so Hidden will not pick the grenade again. Once the throw
    /// clip ends it launches the delayed grenade, ends the special and heads for HidingGrenade.
    /// </summary>
    IEnumerator UpdateState_ThrowGrenade()
    {
        isGrenadeRequested = false;

        BattleUnit.PlayClip(clipThrowGrenade);

        while (true)
        {
            if (BattleUnit.IsClipEnded)
            {
                StartCoroutine(FlyingGrenade());                
                nextState = AnimState.HidingGrenade;     
                XRayManager.Instance.DeactivateSpecial();
                break;
            }
            yield return WaitFor.FixedUpdate;
        }
    }

    /// <summary>
    /// Waits 0.5 seconds of fixed time after the throw clip, then spawns the grenade moving toward
    /// +x, offset by -150 in x and 74 in z from the tapped grenadePosition.
    /// </summary>
    private IEnumerator FlyingGrenade()
    {
        float startTime = Time.fixedTime;
        while (true)
        {
            if (Time.fixedTime - startTime >= 0.5f)
            {
                var obj = Instantiate(GameController.Instance.RageEventGrenadePrefab);
                obj.MoveDirX = 1;
                obj.transform.position = grenadePosition + new Vector3(-150, 0, 74);
                yield break;
            }
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Chooses what to appear for, in priority order: minigun, then grenade, then a distant target
    /// for automatic fire. Nothing is chosen while the driver object is active in the hierarchy.
    /// </summary>
    private IEnumerator UpdateState_Hidden()
    {
        while (true)
        {
            //Win/Lose
            if (isBattleEnded)
            {
                // After the battle ends, control passes to WaitFor.Ever(), so no new state is
                // chosen from here.
                yield return WaitFor.Ever();
            }

            if (this.driver.gameObject.activeInHierarchy)
            {
                yield return WaitFor.FixedUpdate;
            }
            else
            {
                if (isMinigunRequested) { nextState = AnimState.AppearingMinigun; }
                else if (isGrenadeRequested) { nextState = AnimState.AppearingGrenade; }
                else if (GetDistantTarget() != null) { nextState = AnimState.AppearingDefault; }
                else
                {
                    yield return WaitFor.FixedUpdate;
                    continue;
                }
                // Ends the coroutine only after nextState has been set, so CoStates never sees a
                // stale choice from this state.
                yield break;
            }
        }
    }

    /// <summary>
    /// The door and appear clip finish before automatic fire starts.
    /// </summary>
    IEnumerator UpdateState_AppearingDefault()
    {
        yield return DoAppear();

        nextState = AnimState.IdleAndFireAuto;
    }

    IEnumerator UpdateState_IdleAndFireDefault()
    {
        BattleUnit.PlayClip(ClipIdle);

        while (!isMinigunRequested && !isBattleEnded && !isGrenadeRequested)
        {
            if (!HasResourcesForManualShoot())
                break;

            var cmd = currentUserCommand;
            currentUserCommand = UserCommand.Empty;

            if (cmd.Command != UserCommand.CommandEnum.TapShoot)
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

            var distTarget = Targeter.FindTargetForManualBillShoot(
                b => b.Type != UnitType.Base,
                cmd.WorldXZ);

            if (distTarget != null)
            {
                yield return FireManual(distTarget);
            }
            else
            {
                yield return FireManualMiss(cmd.WorldXZ);
            }

            BattleUnit.PlayClip(ClipIdle);
        }

        nextState = AnimState.HidingDefault;
    }

    /// <summary>
    /// Loops while no special and no battle end is pending. Each pass either waits for a target,
    /// waits for one to come into range, or fires one automatic clip.
    /// </summary>
    IEnumerator UpdateState_IdleAndFireAuto()
    {
        BattleUnit.PlayClip(ClipIdle);

        // Reset after each shot, so the unit hides only after AwaitingTime seconds pass with no
        // target since the last shot or since appearing.
        float startIdleTime = Time.fixedTime;

        while (true)
        {
            if (!isMinigunRequested && !isBattleEnded && !isGrenadeRequested)
            {
                var distTarget = GetDistantTarget();

                if (distTarget == null)
                {
                    if (Time.fixedTime - startIdleTime >= AwaitingTime || isGrenadeRequested)
                    {
                        break;
                    }

                    BattleUnit.PlayClipIfNotPlaying(ClipIdle);
                    yield return WaitFor.FixedUpdate;
                    continue;
                }

                // The target is kept set so OnAutoShootTriggered, called from the clip event, can
                // hit it.
                SetTarget(distTarget);


                if (ShootingUtils.IsTargetInShootRangeRadius(distTarget))
                {
                    // The pre-attack enumerator is stepped by hand so a minigun request or battle
                    // end can cut it short. After it finishes, a dead target or any new request
                    // skips the shot.
                    var i = CoBeforeMeleeAttack(ClipIdle);
                    while (!isMinigunRequested && !isBattleEnded && i.MoveNext())
                        yield return i.Current;
                    if (Target.IsDead || isMinigunRequested || isBattleEnded || isGrenadeRequested)
                        continue;

                    int clipFire = clipFireAuto;
                    // OnAutoShootTriggered runs on the clip's animation event. The delegate is
                    // cleared once the clip ends so it cannot fire on a later play of the same
                    // clip.
                    BattleUnit.PlayClip(clipFire, OnAutoShootTriggered);
                    do
                    {
                        yield return WaitFor.FixedUpdate;
                    } while (!BattleUnit.IsClipEnded);

                    BattleUnit.ClearEventDelegate(clipFire);

                    startIdleTime = Time.fixedTime;
                }
                else
                {
                    BattleUnit.PlayClipIfNotPlaying(ClipIdle);
                    yield return WaitFor.FixedUpdate;
                }
            }
            else
            {
                break;
            }
        }

        nextState = AnimState.HidingDefault;
    }

    /// <summary>
    /// Appears with the grenade clip, since DoAppearActionInternal picks clips by the current
    /// animState.
    /// </summary>
    IEnumerator UpdateState_AppearingGrenade()
    {
        yield return DoAppear();
        nextState = AnimState.ThrowGrenade;
    }

    /// <summary>
    /// Each hiding state shares CoHiding. The disappear clip still differs because
    /// DoAppearActionInternal reads animState.
    /// </summary>
    IEnumerator UpdateState_HidingGrenade()
    {
        yield return CoHiding();
    }
    IEnumerator UpdateState_HidingDefault()
    {
        yield return CoHiding();
    }

    IEnumerator UpdateState_AppearingMinigun()
    {
        yield return DoAppear();
        nextState = AnimState.FireMinigun;
    }

    /// <summary>
    /// If the battle has already ended, it skips the burst and goes straight to hiding. Otherwise
    /// the burst runs for specialInfo.ActionTime seconds while rage drains linearly from max to
    /// zero.
    /// </summary>
    IEnumerator UpdateState_FireMinigun()
    {
        if (!isBattleEnded)
        {
            isMinigunRequested = false;

            float deltaTime = 0;
            float rageRatio = 0;

            var clip = ClipFire;
            int minigunShots = 0;
            var specialInfo = XRayManager.Instance.Specials[XRayManager.SpecialsType.Minigun];

            // Runs on each fire-clip event. minigunShots is tested before it is incremented, so
            // the bus effect spawns on shots 0, 3, 6 and so on. A shot with no random target shows
            // a fake miss instead.
            var eventDelegate = new BattleUnit.AnimationEventDelegate(() =>
            {
                Fire(false, false);
                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayMinigun(BattleUnit.AudioSource));

                if (minigunShots % 3 == 0)
                    minigunFx.Spawn();
                ++minigunShots;

                GameController.Instance.CameraController.ShakeOnBulletShot();

                var distTarget = Targeter.GetRandomTargetForLeftTeamBillMinigun();
                if (distTarget != null)
                    Attack(AttackType.Minigun, distTarget, specialInfo.Damage);
                else
                    FakeMinigunMissedShot();
            });

            BattleUnit.PlayClip(clip, eventDelegate);

            do
            {
                deltaTime += Time.fixedDeltaTime;
                // For example, with ActionTime 5 and a max of 100, rage reads 80 after 1 second of
                // fixed time and reaches 0 at the end.
                rageRatio = 1f - deltaTime / specialInfo.ActionTime;
                resourceManager.Rage.Resource = (int) (resourceManager.Rage.MaxValue * rageRatio);
                yield return WaitFor.FixedUpdate;
            } while (deltaTime < specialInfo.ActionTime);

            // The event delegate is removed and looping minigun audio stopped before the special
            // is deactivated.
            BattleUnit.ClearEventDelegate(clip);
            if(BattleUnit.AudioSource.isPlaying)
                BattleUnit.AudioSource.Stop();
            XRayManager.Instance.DeactivateSpecial();
        }

        nextState = AnimState.HidingMinigun;
    }

    IEnumerator UpdateState_HidingMinigun()
    {
        yield return CoHiding();
    }

    //////////////////////
    ////////////////////// utils
    //////////////////////

    private ICommonBehaviour GetDistantTarget()
    {
        return Targeter.FindBestDistTargetForHumanAttacker(
            b => b.Type != UnitType.Base);
    }

    private IEnumerator CoHiding()
    {
        yield return DoDisappear();

        nextState = AnimState.Hidden;
    }

    /// <summary>
    /// Returns false only while the minigun is firing and the game is paused, and true in every
    /// other case.
    /// </summary>
    private bool CheckAudioSourcePause(bool gamePaused)
    {
        return animState != AnimState.FireMinigun || !gamePaused;
    }

    /// <summary>
    /// A manual shot needs at least the rage cost listed for the h_bill unit type.
    /// </summary>
    private bool HasResourcesForManualShoot()
    {
        return resourceManager.Rage.Resource >= UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_bill).Rage;
    }

    private void FixedUpdate()
    {
        ++fixedTick;
    }

    private void Update()
    {
        ++tick;
    }

    /// <summary>
    /// Clears a tap once at least 2 Update frames and 2 FixedUpdate ticks have passed since it was
    /// issued. A tap at tick 10 and fixedTick 5 clears once tick reaches 12 and fixedTick reaches
    /// 7.
    /// </summary>
    private IEnumerator CoExpireUserCommands()
    {
        while (true)
        {
            if (currentUserCommand.Command != UserCommand.CommandEnum.None
                && tick >= currentUserCommand.Tick + 2
                && fixedTick >= currentUserCommand.FixedTick + 2)
            {
                currentUserCommand = UserCommand.Empty;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Ignored after the battle ends. A new tap replaces any pending one, because only one command
    /// is held.
    /// </summary>
    public void DoManualShoot(Vector3 battlePoint)
    {
        if (isBattleEnded) return;

        this.currentUserCommand = new UserCommand(
            UserCommand.CommandEnum.TapShoot,
            this.tick,
            this.fixedTick,
            new Vector2(battlePoint.x, battlePoint.z));

        BattleDebugEffects.Instance.SpawnDebugCross(battlePoint, GameController.Instance.EffectsParent, Color.white, true);
    }

    private IEnumerator DoAppear()
    {
        yield return DoAppearActionInternal(true);
    }

    private IEnumerator DoDisappear()
    {
        yield return DoAppearActionInternal(false);
    }

    /// <summary>
    /// The order is mirrored. Appearing activates and opens the door, shows the sprite, then plays
    /// the appear clip. Hiding plays the disappear clip, hides the sprite, closes the door, then
    /// deactivates it.
    /// </summary>
    private IEnumerator DoAppearActionInternal(bool isAppear)
    {
        if (isAppear)
        {
            bus.Presenter.Skin.DoorTop.gameObject.SetActive(isAppear);
            yield return CoPlayDoors(isAppear);
            billSprite.enabled = true;
        }

        int clip;
        if (isAppear)
        {
            if (animState == AnimState.AppearingMinigun) clip = clipAppearMinigun;
            else if (animState == AnimState.AppearingGrenade) clip = clipAppearGrenade;
            else clip = clipAppearDefault;
        }
        else
        {
            if (animState == AnimState.HidingMinigun) clip = clipDisappearMinigun;
            else if (animState == AnimState.HidingGrenade) clip = clipDisappearGrenade;
            else clip = clipDisappearDefault;
        }

        yield return CoPlayClipOnce(clip);

        if (!isAppear)
        {
            billSprite.enabled = false;
            yield return CoPlayDoors(isAppear);

            bus.Presenter.Skin.DoorTop.gameObject.SetActive(isAppear);
        }
    }

    /// <summary>
    /// Damage is applied at once, before the clip plays. The wait ends early if a new tap arrives,
    /// so rapid taps cut the clip short.
    /// </summary>
    private IEnumerator FireManual(ICommonBehaviour distTarget)
    {
        FireManualCommon();

        Attack(AttackType.Manual, distTarget, BusManager.Instance.GetFeatureValue(BusManager.Feature.Damage, BusManager.FeatureSource.BusLevel, BusManager.FeatureLevel.Current));

        BattleUnit.PlayClip(clipFireManual);

        do
        {
            yield return WaitFor.FixedUpdate;
        } while (!this.BattleUnit.IsClipEnded && currentUserCommand.Command != UserCommand.CommandEnum.TapShoot);
    }

    /// <summary>
    /// A miss still spends rage and fires, placing the impact on the ground under the tapped point.
    /// </summary>
    private IEnumerator FireManualMiss(Vector2 worldXZ)
    {
        FireManualCommon();

        BillBehaviour.SpawnBulletHit(XYZ, new Vector3(worldXZ.x, 0, worldXZ.y));

        BattleUnit.PlayClip(clipFireManual);

        do
        {
            yield return WaitFor.FixedUpdate;
        } while (!this.BattleUnit.IsClipEnded && currentUserCommand.Command != UserCommand.CommandEnum.TapShoot);
    }

    /// <summary>
    /// Both manual paths charge the h_bill unit cost through SpendResources before firing.
    /// </summary>
    private void FireManualCommon()
    {
        DidFire = true;

        resourceManager.SpendResources(UnitsManager.Instance.GetUnitCost(CreatureTemplate.CreatureType.h_bill));
        Fire(false, true);
    }

    /// <summary>
    /// Uses the Target left set by UpdateState_IdleAndFireAuto and does not clear it.
    /// </summary>
    private void OnAutoShootTriggered()
    {
        DidFire = true;

        Fire(false, true); 
        if (!Target.IsDead)
            DoAttack(AttackType.AutoAttack, BusManager.Instance.GetFeatureValue(BusManager.Feature.Damage, BusManager.FeatureSource.BusLevel, BusManager.FeatureLevel.Current));
    }

    /// <summary>
    /// The target is set only for the length of the attack and cleared afterwards.
    /// </summary>
    private void Attack(AttackType attackType, ICommonBehaviour distTarget, int weaponDamage)
    {
        SetTarget(distTarget);
        DoAttack(attackType, weaponDamage);
        ClearTarget();
    }

    /// <summary>
    /// The impact effect spawns before damage is applied. A kill of a zombie creature type posts
    /// one count toward the UseXRay achievement.
    /// </summary>
    private void DoAttack(AttackType attackType, int weaponDamage)
    {
        int dirX = Targeter.MoveDirectionX;

        BillBehaviour.SpawnBulletHit(XYZ, Target.XYZ);

        bool killed = AttackManager.DoAttack(
            attacker: this,
            target: Target,
            damage: weaponDamage,
            damageType: DamageType.Range,
            dirX: dirX);

        if (killed && UnitsManager.IsZombie(Target.CreatureType))
        {
            AchievementService.Instance.Post(Achievement.UseXRay, 1);
        }
    }

    private enum AttackType
    {
        AutoAttack,
        Minigun,
        Manual
    }

    /// <summary>
    /// Places the miss effect at a random x within 300 units left of the barricade and a random z
    /// from 0 to 92.
    /// </summary>
    private void FakeMinigunMissedShot()
    {
        var barricadePosX = GameController.BarricadePosition.x;
        var x = UnityRandom.Range(barricadePosX - 300f, barricadePosX);
        var z = UnityRandom.Range(0f, 92f); 

        var missedShot = Instantiate<FxBulletHit>(GameController.Instance.BattleEffects.FxBulletHit);
        missedShot.transform.position = new Vector3(x, ApplySpriteOffsetY.Get(z), z);
    }

    #region IHumanBehaviour

    /// <summary>
    /// Returns false without applying any damage.
    /// </summary>
    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        return false;
    }

    protected override void OnMoralDebuffApplied(bool debuffApplied)
    {

    }
    #endregion

    /// <summary>
    /// Starts the open or close animation on the top door, then waits in fixed steps until the door
    /// reports it has ended.
    /// </summary>
    private IEnumerator CoPlayDoors(bool isOpen)
    {
        bus.Presenter.Skin.SetDoorTopAnimation
            (isOpen
             ? BusSkin.DoorTopAnimation.open
             : BusSkin.DoorTopAnimation.close);
        bus.Presenter.Skin.DoorTop.Playing = true;
        do
        {
            yield return WaitFor.FixedUpdate;
        } while (!bus.Presenter.Skin.DoorTop.Ended);
    }

    private void OnBattleEnded()
    {
        isBattleEnded = true;
    }

    /// <summary>
    /// A grenade special takes its rage cost from the config at once and stores the tapped point.
    /// Only the flags are set here, and Hidden or the fire states act on them later.
    /// </summary>
    private void OnSpecialActivated(XRayManager.SpecialsType specialType, Vector3 battlePoint)
    {
        switch (specialType)
        {
            case XRayManager.SpecialsType.Minigun:
                isMinigunRequested = true;
                break;
            case XRayManager.SpecialsType.Grenade:
                resourceManager.Rage.Resource -= WeeklyEventManager.Config.Rage.GrenadeCost;
                isGrenadeRequested = true;
                grenadePosition = battlePoint;
                break;
        }
    }

    /// <summary>
    /// Removes both event handlers added in InitBill. The GameController check allows teardown
    /// after its instance is gone.
    /// </summary>
    void OnDestroy()
    {
        XRayManager.Instance.SpecialActivated -= OnSpecialActivated;

        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

    protected override void OnDrawGizmos()
    {

    }
}
