/*
 * Plays a lightning strike as a coroutine run by GameController. It starts the sound and the
 * lightning and dust effects together, adds a damage explosion after about 0.1 s of fixed time,
 * then shakes the camera for a ground hit one fixed step later. A strike by position passes no
 * dealer to the explosion.
 */
using System;
using System.Collections;
using UnityEngine;

public class FxLightingSpawner
{


	private const float ShakeLightningDuration = 2f;

	private const float ExplosionPause = 0.1f;

	private const float EffectsPause = 0.1f;

	public void DoLightStikeByUnit(CommonUnitBehaviour dealerUnit)
	{
		GameController.Instance.StartCoroutine(CoSpawnEffects(dealerUnit, dealerUnit.XYZ, dealerUnit.BattleUnit.AudioSource));
	}

	public void DoLightStikeByXYZ(UnityEngine.Vector3 strikeXYZ, AudioSource audioSource)
	{
		GameController.Instance.StartCoroutine(CoSpawnEffects(null, strikeXYZ, audioSource));
	}

	private IEnumerator CoSpawnEffects(CommonUnitBehaviour dealerUnit, UnityEngine.Vector3 xyz, AudioSource audioSource)
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
		{
			m.PlayLightning(audioSource);
		});
		// The lightning effect is placed one unit lower on z than the strike point; the dust
		// effect sits at the point itself.
		UnityEngine.Object.Instantiate<FxDustExplosion>(GameController.Instance.BattleEffects.FxLightning, xyz - new UnityEngine.Vector3(0f, 0f, 1f), UnityEngine.Quaternion.identity);
		UnityEngine.Object.Instantiate<FxDustExplosion>(GameController.Instance.BattleEffects.FxDustExplosion, xyz, UnityEngine.Quaternion.identity);
		// The pause is measured on fixed time, so it follows the physics clock.
		float endTime = UnityEngine.Time.fixedTime + 0.1f;
		while (UnityEngine.Time.fixedTime < endTime)
		{
			yield return WaitFor.FixedUpdate;
		}
		DamageExplosion expl = UnityEngine.Object.Instantiate<DamageExplosion>(GameController.Instance.Explosions.DamageExplosion, xyz, UnityEngine.Quaternion.identity);
		expl.InitLightingExplosion(dealerUnit, 0.1f);
		yield return WaitFor.FixedUpdate;
		GameController.Instance.CameraController.ShakeOnGroundHit(2f, 1);
		yield break;
	}
}
