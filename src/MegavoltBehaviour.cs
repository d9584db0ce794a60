using UnityEngine;
using System.Collections;

/// <summary>
/// Gains a timed shield: ranged hits are fully resisted, and a melee hit ends it with a lightning
/// strike instead of damage.
/// </summary>
public class MegavoltBehaviour : ZombieBehaviour
{
	#region FIELDS

	private const float SpecialTime = 20;					// 20 seconds.
	private const float EffectsPause = 0.1f;

	private int clipSpecial;

	private bool isOnSpecial;
	private bool isOnPause;									// Temporary pause during special.

	#endregion

	#region ZombieBehaviour IMPLEMENTATION

	protected override void CustomZombieInit()
	{
		base.CustomZombieInit ();
		this.clipSpecial = BattleUnit.GetClip (ClipData.HashDischarge);
	}

	protected override IEnumerator CoRest()
	{
		// Check special - then Rest standard.

		if (UnityEngine.Random.Range (0, 100) < Creature.Template.SpecialActionProbability) {
			yield return this.CoSpecial ();
		}

		yield return base.CoRest ();
	}

	protected override IEnumerator CoDoActionBeforeAttack (int clipWait)
	{
		// Check special - then Attack standard.

		if (UnityEngine.Random.Range (0, 100) < Creature.Template.SpecialActionProbability) {
			yield return this.CoSpecial ();
		}

		yield return base.CoDoActionBeforeAttack (clipWait);
	}

	private IEnumerator CoSpecial()
	{
		// Apply special effect - drop media to add shield.
		// Lock "isOnSpecial" for X seconds.

		float specialTime = MegavoltBehaviour.SpecialTime;
		BattleUnit.PlayClip (clipSpecial, null);
		BattleUnit.SetGlowEffect (true, global::BattleUnit.GlowType.Blue);
		this.isOnSpecial = true;

		// The 20 seconds count down only while unfrozen, so freezing extends the shield. The loop
		// also ends early once a melee hit clears isOnSpecial.
		while (IsDead == false && isOnSpecial && specialTime > 0)
		{
			if (this.IsFrozen == false) {
				specialTime -= Time.fixedDeltaTime;
			}
			yield return WaitFor.FixedUpdate;
		}
		this.isOnSpecial = false;

		// Special is dead - already cleared in Die().
		// Specal is over.

		if (IsDead == false)
		{
			// Restores the red glow only when the Rage bonus is active; otherwise the glow is
			// turned off.
			BattleUnit.SetGlowEffect (Randomizer.CurrentBonus == UnitRandomizer.Bonus.Rage, global::BattleUnit.GlowType.Red);
		}
	}

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		// Pause for X seconds after hitting the melee unit in special moment.

		if (this.isOnPause) {
			return false;
		}

		// Disable self-melee-hitting to finish special. Damage to wall is OK.

		MegavoltBehaviour dealerAsMegavolt = (dealer as MegavoltBehaviour);
		if (dealerAsMegavolt != null && dealerAsMegavolt == this) {
			return false;
		}

		// Stop special effects and don't take damage.

		if (this.isOnSpecial && (dmgType != DamageType.Range) && this.IsFrozen == false)
		{
			this.isOnSpecial = false;
			StartCoroutine (CoPause (EffectsPause));

			GameController.Instance.BattleEffects.FxLightingSpawner.DoLightStikeByUnit (this);
			return false;
		}

		// Damage on normal mode.

		return base.Attacked (dealer, damage, dmgType, dmgDirX, options);
	}

	public override float GetResist(DamageType dmgType)
	{
		// No damage from range attacks during special.

		if (this.isOnSpecial && (dmgType == DamageType.Range)) {
			// Full resist, meaning ranged damage is scaled to zero rather than rejected.
			return 1.0f;
		}

		// Base resist from shiels, bonuses, etc.

		return base.GetResist (dmgType);
	}

	private IEnumerator CoPause(float pause)
	{
		isOnPause = true;
		yield return CoInternalPause (pause);
		isOnPause = false;
	}

	private IEnumerator CoInternalPause(float pause)
	{
		// Uses fixed time, so the pause follows the physics clock and is stretched by time scale.
		float fixedTimePause = UnityEngine.Time.fixedTime + pause;

		while ( UnityEngine.Time.fixedTime < fixedTimePause ) {
			yield return WaitFor.FixedUpdate;
		}
	}

	#endregion
}
