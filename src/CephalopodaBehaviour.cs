/*
 * A boss zombie whose CoMain runs fixed stages in order: a two-second idle intro, an idle phase
 * that lasts while health is above 75%, attack phases ended by the 50% health mark and then by a
 * final-strike timer, and finally an endless enrage. Phases 2 and 3 and the enrage each open with
 * a special attack that hits every unit other than buses, barricades and Cephalopodas, and takes a
 * fraction of the bus's max health. Simple attacks share one cooldown timestamp, and their damage
 * falls off with distance over a range fixed once from the bus position. Hits restart a sprite
 * blink tween that is built on first use and killed in Die and OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class CephalopodaBehaviour : ZombieBehaviour
{
	/// <summary>
	/// Four extra sources on the unit's game object, filled in CustomZombieInit and handed together
	/// to the hit sound in Attacked.
	/// </summary>
	private List<AudioSource> audioSources;

	/// <summary>
	/// Starts at 0, so the first cooldown check passes once fixedTime reaches the cooldown.
	/// </summary>
	private float lastSimpleAttackFixTime;
	private Sequence maskAnim;

	/// <summary>
	/// Distance at which simple-attack damage drops to zero; set at the start of CoMain.
	/// </summary>
	private float simpleAttackRange;

	/// <summary>
	/// The empty default delegate lets SpecialAttack invoke the event with no subscribers without a
	/// null check.
	/// </summary>
	public event System.Action UltimateStrike = () => { };

	protected override void CustomZombieInit()
	{
		audioSources = new List<AudioSource>();

		for (int i = 0; i < 4; i++)
		{
			var source = BattleUnit.gameObject.AddComponent<AudioSource>();
			SoundManager.Instance.SetBattleMixerGroupToSource(source);
			audioSources.Add(source);
		}

		BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
	}

	protected override IEnumerator CoMain()
	{
		// Range is 1.25 times the boss-to-bus x distance: with the bus 40 away the range is 50, so
		// a unit standing at the bus still takes 20% of the damage.
		simpleAttackRange = Mathf.Abs(GameController.Instance.BattleBus.transform.position.x - XYZ.x) / 80 * 100;

		yield return CoStart();
		yield return CoPhase1();
		yield return CoPhase2();
		yield return CoPhase3();
		yield return CoEnrage();
	}

	#region ai

	private IEnumerator CoTest()
	{
		while (!IsDead)
		{
			yield return SimpleAttack();
			yield return SpecialAttack(0f);
		}
	}

	private IEnumerator CoStart()
	{
		var timer = Time.fixedTime;
		// The time is checked only after each CoIdle completes, so the intro can run past two
		// seconds by part of a clip.
		while (!IsDead && Time.fixedTime - timer < 2f)
		{
			yield return CoIdle(ClipData.HashIdle3);
		}
	}

	private IEnumerator CoPhase1()
	{
		if (!IsDead)
		{
			SoundManager.Instance.TryPlayOn<SoundsBattle>(s => s.CephStart(BattleUnit.AudioSource));

			yield return CoIdle(ClipData.HashIdle2);
		}

		while (!IsDead && Creature.HealthPoints.CurrentInPercent > 75f)
		{
			yield return CoIdle(ClipData.HashIdle);
		}
	}

	private IEnumerator CoPhase2()
	{
		if (!IsDead)
		{
			yield return SpecialAttack(0.25f);
		}

		while (!IsDead && Creature.HealthPoints.CurrentInPercent > 50f)
		{
			// IsSimpleAttackReady also stamps the time when it returns true, so each call that
			// succeeds consumes the cooldown.
			if (IsSimpleAttackReady())
			{
				yield return SimpleAttack();
			}
			else
			{
				yield return CoIdle(ClipData.HashIdle);
			}
		}
	}

	private IEnumerator CoPhase3()
	{
		if (!IsDead)
		{
			yield return SpecialAttack(0.25f);
		}

		// The UI timer uses the same cooldown as the loop below, so the two run for the same
		// length of time.
		GameController.Instance.FinalStrikeUI.ShowTimer(System.TimeSpan.FromSeconds(
				(double)BattleParams.Instance.CephalopodaFinalStrikeCooldown
			)
		);
		var timer = Time.fixedTime;

		// This phase ends on elapsed time rather than health, then CoMain moves to the enrage.
		while (!IsDead &&
		       Time.fixedTime - timer < BattleParams.Instance.CephalopodaFinalStrikeCooldown)
		{
			if (IsSimpleAttackReady())
			{
				yield return SimpleAttack();
			}
			else
			{
				yield return CoIdle(ClipData.HashIdle);
			}
		}
	}

	private IEnumerator CoEnrage()
	{
		if (!IsDead)
		{
			yield return SpecialAttack(0.51f);
		}

		while (!IsDead)
		{
			yield return CoIdle(ClipData.HashIdle);
		}
	}

	bool IsSimpleAttackReady()
	{
		// Example: with a cooldown of 3 and a last attack at 10, this first returns true at
		// fixedTime 13.
		var result = Time.fixedTime - lastSimpleAttackFixTime >= BattleParams.Instance.CephalopodaSimpleAttackCooldown;
		if (result)
		{
			lastSimpleAttackFixTime = Time.fixedTime;
		}
		return result;
	}

	protected override bool Attack(bool isCritical)
	{
		GameController.Instance.CameraController.ShakeOnGroundHit(0.5f, 2);

		var allUnits = GameController.Instance.UnitRegister.Units;
		var units = new List<ICommonBehaviour>();

		// Targets are copied into a separate list first, so the attack loop does not enumerate the
		// register itself.
		foreach (var unit in allUnits)
		{
			if (unit is BusBehaviour || unit is BarricadeBehaviour || unit is CephalopodaBehaviour)
				continue;

			units.Add(unit);
		}

		foreach (var unit in units)
		{
			// Example: base damage 100, range 50, unit 10 away gives (1 - 0.2) * 100 = 80; at 50
			// or more the clamp gives 0 damage, but the fire repeat damage below is still applied.
			float distToRight = System.Math.Abs(unit.XYZ.x - XYZ.x);

			AttackManager.DoAttack(
				source: this,
				target: unit,
				damage: ((int)((1 - Mathf.Clamp01(distToRight / simpleAttackRange)) *
				               BattleParams.Instance.CephalopodaSimpleAttackDamage)),
				damageType: DamageType.Fire,
				dmgDirX: -1,
				options: SetAttackOptions
			);

			GameController.Instance.FireManager.MakeRepeatDamage(
				target: unit,
				interval: FireManager.DefaultInterval,
				damageValue: BattleParams.Instance.CephalopodaFireRepeatDamage
			);
		}

		return true;
	}

	/// <summary>
	/// Passed as the options callback to every DoAttack in this class.
	/// </summary>
	void SetAttackOptions(AttackOptions options)
	{
		options[AttackOption.DenySpawnDamageEffect] = true;
	}
	
	#endregion

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
		AttackOptions options)
	{
		DoBlinkOnHit();

		// TryGet defaults to true, so the sound plays when the option is absent; clearing it
		// afterwards stops the base class from seeing it as set.
		if (options.TryGet(AttackOption.PlaySound, true))
		{
			SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.BarricadeAttacked(audioSources));
			options[AttackOption.PlaySound] = false;
		}

		if (options.TryGet(AttackOption.DenySpawnDamageEffect, true))
		{
			options[AttackOption.DenySpawnDamageEffect] = true;
		}

		// Whatever the dealer asked for, Critical is always false by the time the base method
		// runs.
		if (options.TryGet(AttackOption.Critical, true))
		{
			options[AttackOption.Critical] = false;
		}

		return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
	}

	#region attacks

	IEnumerator SimpleAttack()
	{
		if (!IsDead)
		{
			SoundManager.Instance.TryPlayOn<SoundsBattle>(s => s.CephMelee(BattleUnit.AudioSource));

			yield return CoAttack();
		}
	}

	IEnumerator SpecialAttack(float percent)
	{
		// Runs at the fire clip's animation event: the overlay flashes white, black, then back to
		// its previous color, twice, before the damage is dealt.
		BattleUnit.AnimationEventDelegate attackEvent = () =>
		{
			GameController.Instance.CameraController.ShakeOnGroundHit(0.5f, 8);

			var overlay = GameController.Instance.MainCamera.GetComponent<ScreenColorOverlay>();
			// The overlay color captured before the flash, so the sequence can return to it.
			Color c2 = overlay.overlayColor;


			DOTween.Sequence()
				.Append(DOTween.To(() => overlay.overlayColor, x => overlay.overlayColor = x,
					new Color32(255, 255, 255, 255), 0.05f))
				.Append(DOTween.To(() => overlay.overlayColor, x => overlay.overlayColor = x,
					new Color32(0, 0, 0, 255), 0.05f))
				.Append(DOTween.To(() => overlay.overlayColor, x => overlay.overlayColor = x, c2, 0.05f))
				.SetLoops(2);

			var units = GameController.Instance.UnitRegister.Units;
			var filteredUnits = new List<ICommonBehaviour>();

			foreach (var unit in units)
			{
				if (unit is BusBehaviour || unit is BarricadeBehaviour || unit is CephalopodaBehaviour)
					continue;

				filteredUnits.Add(unit);
			}

			foreach (var unit in filteredUnits)
			{
				AttackManager.DoAttack(
					source: this,
					target: unit,
					damage: BattleParams.Instance.CephalopodaUltDamage,
					damageType: DamageType.Fire,
					dmgDirX: -1,
					options: SetAttackOptions
				);
			}

			// Damage is a share of the bus's max health, truncated: max 1000 at 0.25 gives 250.
			AttackManager.DoAttack(
				source: this,
				target: GameController.Instance.BattleBus.BusBehaviour,
				damage: (int)((GameController.Instance.BattleBus.BusBehaviour.HealthPoints.Max * percent)),
				damageType: DamageType.Fire,
				dmgDirX: -1,
				options: SetAttackOptions
			);
		};

		UltimateStrike();

		SoundManager.Instance.TryPlayOn<SoundsBattle>(s => s.CephUlt(BattleUnit.AudioSource));
		BattleUnit.PlayClip(ClipData.HashFire, attackEvent);

		// The loop also stops on death; afterwards the handler is removed so a later HashFire play
		// does not run it.
		while (!IsDead && !BattleUnit.IsClipEnded)
		{
			yield return WaitFor.FixedUpdate;
		}

		BattleUnit.ClearEventDelegate(ClipData.HashFire);
	}

	#endregion

	#region anim

	private void InitMasksTween()
	{
		// Paused and kept alive after completion, so DoBlinkOnHit can replay the same sequence on
		// every hit.
		maskAnim = DOTween.Sequence()
			.Pause()
			.SetAutoKill(false);

		// Tints to white over 0.05 s, then fades back to the default color over 0.5 s.
		maskAnim.Insert(0,
			DOTween.To(
				() => BattleUnit.AnimatorSprite.material.GetColor(Colors.LerpColor.Id),
				x => BattleUnit.AnimatorSprite.material.SetColor(Colors.LerpColor.Id, x),
				Color.white,
				0.05f));

		maskAnim.Insert(0.05f,
			DOTween.To(
				() => BattleUnit.AnimatorSprite.material.GetColor(Colors.LerpColor.Id),
				x => BattleUnit.AnimatorSprite.material.SetColor(Colors.LerpColor.Id, x),
				Colors.DefaultUnitColor,
				0.5f));
	}

	void DoBlinkOnHit()
	{
		if (maskAnim == null)
		{
			InitMasksTween();
		}

		// Restart replays from the beginning even if a blink is still running.
		maskAnim?.Restart();
	}

	private void OnDestroy()
	{
		maskAnim?.Kill();
	}

	#endregion

	protected override Vector3 GetDieAnimationScaleX()
	{
		return new Vector3(Targeter.MoveDirectionX, 1, 1);
	}

	protected override void Die()
	{
		var boom = Object.Instantiate(GameController.Instance.BattleEffects.FxCephalopodaDeathExplosions,
			GameController.Instance.EffectsParent);
		boom.transform.position = BattleUnit.transform.position;
		boom.PlayExplosions(2);

		// Resetting the color after killing the tween keeps a blink cut off by death from leaving
		// the sprite tinted.
		TweenUtils.KillAndNull(ref maskAnim);
		BattleUnit.AnimatorSprite.material.SetColor(Colors.LerpColor.Id, Colors.DefaultUnitColor);

		var allUnits = GameController.Instance.UnitRegister.RightUnits;
		var units = new List<ICommonBehaviour>();

		foreach (var unit in allUnits)
		{
			if (unit is BusBehaviour || unit is BarricadeBehaviour || unit is CephalopodaBehaviour)
				continue;

			units.Add(unit);
		}

		foreach (var unit in units)
		{
			// int.MaxValue damage is dealt to each right-side unit other than buses, barricades
			// and Cephalopodas.
			AttackManager.DoAttack(
				source: this,
				target: unit,
				damage: int.MaxValue,
				damageType: DamageType.Fire,
				dmgDirX: -1,
				options: SetAttackOptions
			);
		}

		base.Die();
		StartCoroutine(CoDie(ClipData.HashDeath));
	}
}
