/*
 * Runs an event shooter that is kept out of the unit register, ignores incoming damage and stays
 * hidden until it pops up to fire a minigun. The shooter never walks or aims by itself. After an
 * initial five-second wait, CoStates loops forever: it waits out the cooldown set by UpdateStats,
 * then CoSpecialStates plays the appear clip, fires for the shooting duration and plays the
 * disappear clip. The isOnTop flag and the shared action enumerator let both CoSpecialStates and
 * OnBattleEnded finish the current step and hide the sprite cleanly. When the battle ends, every
 * coroutine is stopped and, if the shooter is visible, it plays its disappear clip.
 */
using PRILEVIO.WeeklyEvent.ConfigReaders;
using UnityEngine;
using System.Collections;

public class EventBillBehaviour : HumanRangeBehaviour
{
    private const float AwaitingTime = 3;

    private const float MinigunMissAreaX = 100;

    private int clipAppear;

    private int clipDisappear;

    private bool isOnTop;

    private SpriteRenderer billSprite;

    private IEnumerator action;

    private XRayManager.SpecialsType behaviourState;

    private int clipFire;

    private float lastShootingTime;

    /// <summary>
    /// Until UpdateStats runs, the cooldown is int.MaxValue seconds. The first burst still happens,
    /// because lastShootingTime starts at float.MinValue, but after that later bursts are in effect
    /// blocked.
    /// </summary>
    private int cooldown = int.MaxValue;

    private int damage;

    private int shootingDuration;

    protected override int ClipFire => clipFire;

    private XRayManager.SpecialsType BehaviourState
    {
        get { return behaviourState; }
        set
        {
            behaviourState = value;
            clipFire = BattleUnit.GetClip(ClipData.HashFireMinigun);
            clipAppear = BattleUnit.GetClip(ClipData.HashAppear);
            clipDisappear = BattleUnit.GetClip(ClipData.HashDisappear);
        }
    }

    /// <summary>
    /// The cooldown and shooting duration are whole seconds compared against Time.fixedTime. The
    /// damage is passed to every minigun hit.
    /// </summary>
    public void UpdateStats(CornFarmReader.BarricadeLevelData barricadeLevelData)
    {
        cooldown = barricadeLevelData.BanditBillCooldown;
        damage = barricadeLevelData.BanditBillDamage;
        shootingDuration = barricadeLevelData.BanditBillShootingDuration;
    }

    public void InitHuman(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit)
    {
        GameController.Instance.BattleEnded += OnBattleEnded;
        SoundManager.Instance.AddBattleAudioChecker(battleUnit.AudioSource, CheckAudioSourcePause);

        // float.MinValue makes Time.fixedTime - lastShootingTime huge (about 3.4e38), so
        // IsOnCooldown returns false for the first check whatever the cooldown is.
        lastShootingTime = float.MinValue;

        InitHuman(new Spawner.SpawnInfo
        {
            Team = team,
            RealType = humanType,
            BattleUnit = battleUnit,
            SpawnLookDirectionX = 1,
        });

        // The sprite is hidden until DoAppearAction(true) enables it.
        billSprite = BattleUnit.Animator.GetComponent<SpriteRenderer>();
        billSprite.enabled = false;

        // The shooter is removed from the register right after base init.
        GameController.Instance.UnitRegister.UnregisterUnit(this);

        BehaviourState = XRayManager.SpecialsType.Default;
    }

    private bool CheckAudioSourcePause(bool gamePaused)
    {
        // Returns false only when the minigun state is active and the game is paused. Every other
        // combination returns true.
        return !(behaviourState == XRayManager.SpecialsType.Minigun && gamePaused);
    }

    private void ReRunDefaultBehaviour()
    {
        StartCoroutine(CoStates());
    }

    protected override IEnumerator CoStates()
    {
        var startTime = Time.fixedTime;

        // The shooter waits a fixed 5 seconds of physics time before it first appears.
        while (Time.fixedTime - startTime < 5.0f)
        {
            yield return WaitFor.FixedUpdate;
        }

        while (true)
        {
            // Polled once per FixedUpdate. For example, with a cooldown of 10 and a burst that
            // started at t=20, the shooter stays hidden until fixedTime reaches 30.
            while (IsOnCooldown())
            {
                yield return WaitFor.FixedUpdate;
            }

            // The nested enumerator is stepped by hand, so its yields pass through this single
            // coroutine, and StopAllCoroutines stops them all at once.
            var co = CoSpecialStates(XRayManager.SpecialsType.Minigun);
            while (co.MoveNext())
            {
                yield return co.Current;
            }
        }
    }

    private bool IsOnCooldown()
    {
        return Time.fixedTime - lastShootingTime < cooldown;
    }

    private IEnumerator DoAppearAction(bool isAppear)
    {
        // Any sound still playing, such as a minigun loop, is cut before the appear or disappear
        // clip starts.
        if (BattleUnit.AudioSource.isPlaying)
        {
            BattleUnit.AudioSource.Stop();
        }

        if (isAppear)
        {
            billSprite.enabled = true;
            BattleUnit.PlayClip(clipAppear);

            // The coroutine steps once per FixedUpdate until BattleUnit reports the clip has
            // ended, so the sprite is fully shown before any shooting starts.
            while (!BattleUnit.IsClipEnded)
            {
                yield return WaitFor.FixedUpdate;
            }
        }

        if (!isAppear)
        {
            BattleUnit.PlayClip(clipDisappear);

            while (!BattleUnit.IsClipEnded)
            {
                yield return WaitFor.FixedUpdate;
            }

            // The sprite is hidden only after the disappear clip has finished.
            billSprite.enabled = false;
        }
    }

    /// <summary>
    /// Own last action, in our case disappearing
    /// </summary>
    private IEnumerator CoPlayLastActionAndDisappear()
    {
        // In the Default state, the remaining steps of the shared action enumerator run first. In
        // any other state, it is replaced straight away by the disappear action.
        if (behaviourState == XRayManager.SpecialsType.Default)
        {
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }

        action = DoAppearAction(false);
        while (action.MoveNext())
        {
            yield return action.Current;
        }
    }

    protected override void Fire(bool spawnBullet, bool playSound = true)
    {
        // No bullet is spawned. The base fire sound is muted while the minigun plays its own
        // sound.
        base.Fire(false, behaviourState != XRayManager.SpecialsType.Minigun);

        switch (behaviourState)
        {
            case XRayManager.SpecialsType.Minigun:
                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayMinigun(BattleUnit.AudioSource));

                // A random target is picked for each shot. If none is found, a hit effect is shown
                // on the ground instead of dealing damage.
                SetTarget(Targeter.GetEventBillRandomTarget());
                GameController.Instance.CameraController.ShakeOnBulletShot();
                if (Target != null)
                {
                    Attack(damage);
                }
                else
                {
                    FakeMinigunMissedShot();
                }

                break;
        }
    }

    private void Attack(int weaponDamage)
    {
        // A target that died between selection and attack is skipped.
        if (Target != null && !Target.IsDead)
        {
            var directionX = Targeter.MoveDirectionX;
            AttackManager.DoAttack(this, Target, weaponDamage, DamageType.Range, directionX);
        }
    }

    private void FakeMinigunMissedShot()
    {
        // Shot in zombie's field and stop at the farm
        var minX = GameController.Instance.ZombieBase.transform.position.x;
        // For example, with the base at x=1000, the effect lands at an x between 700 and 1000 and
        // a y between 0 and 92. Z equals the raw y, while the drawn y passes through
        // ApplySpriteOffsetY.
        var posX = Random.Range(minX - 300.0f, minX);
        var posY = Random.Range(0.0f, 92.0f);
        var posZ = posY;
        var fxHit = Object.Instantiate(GameController.Instance.BattleEffects.FxBulletHit);
        fxHit.transform.position = new Vector3(posX, ApplySpriteOffsetY.Get(posY), posZ);
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options = null)
    {
        // Always reports the attack as not applied, so the shooter cannot be hurt.
        return false;
    }

    protected override void OnMoralDebuffApplied(bool debuffApplied)
    {
    }

    private void OnBattleEnded()
    {
        // The handler unsubscribes first, so a second BattleEnded event does nothing.
        GameController.Instance.BattleEnded -= OnBattleEnded;

        StopAllCoroutines();

        // If bill is on top, we must play last action and disappear
        if (isOnTop)
        {
            isOnTop = false;
            StartCoroutine(CoPlayLastActionAndDisappear());
        }
    }

    private IEnumerator CoSpecialShoot()
    {
        // The cooldown is measured from the start of the burst, not its end.
        lastShootingTime = Time.fixedTime;

        var lifetime = 0.0f;
        var clip = ClipFire;
        BattleUnit.PlayClip(clip, OnShootTriggered);

        // Time is summed in fixedDeltaTime steps. For example, with a duration of 4 and a step of
        // 0.02, this takes 200 FixedUpdates.
        while (lifetime < shootingDuration)
        {
            lifetime += Time.fixedDeltaTime;
            yield return WaitFor.FixedUpdate;
        }

        // The shot callback registered with PlayClip is removed, so the clip no longer triggers
        // OnShootTriggered.
        BattleUnit.ClearEventDelegate(clip);
    }

    private IEnumerator CoSpecialStates(XRayManager.SpecialsType specialType)
    {
        // Some logic to stop default action and continue after
        if (isOnTop)
        {
            isOnTop = false;

            var co = CoPlayLastActionAndDisappear();
            while (co.MoveNext())
            {
                yield return co.Current;
            }
        }

        // isOnTop is raised before the appear clip plays, so OnBattleEnded will hide the shooter
        // even mid-appearance.
        isOnTop = true;
        BehaviourState = specialType;
        action = DoAppearAction(true);
        while (action.MoveNext())
        {
            yield return action.Current;
        }

        action = CoSpecialShoot();
        while (action.MoveNext())
        {
            yield return action.Current;
        }

        // isOnTop is cleared before the disappear clip, so OnBattleEnded does not start a second
        // disappear.
        isOnTop = false;
        action = DoAppearAction(false);
        // In normal case new action will interrupt it, but if it's the last action on the map, bill will disappear
        while (action.MoveNext())
        {
            yield return action.Current;
        }
    }

    protected override void OnDrawGizmos()
    {
    }
}
