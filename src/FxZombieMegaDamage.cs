/*
 * On enable, restarts its animators and waits crackLifeTime milliseconds of fixed time. It then
 * fades every sprite in spritesToHide over hidingLifeTime milliseconds and destroys the object
 * when that tween is killed. Static helpers test whether a creature type, a damage type and a hit
 * size qualify.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxZombieMegaDamage : MonoBehaviour
{
	[SerializeField] private Animator[] animatorsToPlay;
	[SerializeField] private SpriteRenderer[] spritesToHide;
	[SerializeField] private int crackLifeTime = 5000;
	[SerializeField] private int hidingLifeTime = 2000;
	private Tweener alphaTweener;
	private Coroutine mainCoroutine;

	public static bool IsSuitableCreature(CreatureTemplate.CreatureType creatureType)
	{
		switch (creatureType)
		{
			case CreatureTemplate.CreatureType.z_naked:
			case CreatureTemplate.CreatureType.z_nakedRun:
			case CreatureTemplate.CreatureType.z_puke:
			case CreatureTemplate.CreatureType.z_hunter:
			case CreatureTemplate.CreatureType.z_cheechmarin:
			case CreatureTemplate.CreatureType.z_soldier:
					return true;
			
			default:
				return false;
		}
	}

	public static bool IsSuitableDamage(DamageType damageType)
	{
		switch (damageType)
		{
			case DamageType.Melee:
			case DamageType.Range:
			case DamageType.Explosion:
			case DamageType.ImmortalBoss:
				return true;
			default:
				return false;
		}
	}

	public static bool IsStrongHit(int hpBeforeAttack, int dmgValue)
	{
		// True only when damage exceeds three times the prior HP: with 100 HP, 301 qualifies and
		// 300 does not.
		return dmgValue > hpBeforeAttack * 3;
	}
	
	private void OnEnable()
	{
		// 1. Заново запускаем все анимации 
		foreach (var animator in animatorsToPlay)
		{
			var hash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
			animator.Play(hash, 0, 0f);;
		}
		
		// Stops a previous run so only one timer is active per enable, and t0 restarts from zero.
		if (mainCoroutine != null)
		{
			StopCoroutine(mainCoroutine);
			mainCoroutine = null;
		}

		mainCoroutine = StartCoroutine(CoMain());
	}

	private IEnumerator CoMain()
	{
		var t0 = Time.fixedTime;
		while (true)
		{
			// 2. Держим заданное время
			while (Time.fixedTime - t0 < crackLifeTime / 1000f)
				yield return WaitFor.FixedUpdate;

			// 3. И отрубаем
			alphaTweener = DOTween.ToAlpha(() => spritesToHide[0].color,
					SetColorForSprite, 0f, hidingLifeTime / 1000f)
				.SetUpdate(UpdateType.Fixed)
				.OnKill(OnTweenKill);

			mainCoroutine = null;
			yield break;
		}
	}

	/// <summary>
	/// Applies one tweened color to all listed sprites; the tween reads its start value only from
	/// spritesToHide[0], so the array must not be empty.
	/// </summary>
	private void SetColorForSprite(Color c)
	{
		foreach (var spriteRenderer in spritesToHide)
			spriteRenderer.color = c;
	}

	private void OnTweenKill()
	{
		// The Unity null checks skip Destroy if the component or its object is already destroyed
		// when the tween is killed.
		if (this != null && gameObject != null)
			Destroy(gameObject);
		alphaTweener = null;
	}

	private void OnDisable()
	{
		if (mainCoroutine != null)
		{
			StopCoroutine(mainCoroutine);
			mainCoroutine = null;
		}
	}

	private void OnDestroy()
	{
		// Kills the fade before the sprites it writes to are destroyed.
		if (alphaTweener != null)
			TweenUtils.KillAndNull(ref alphaTweener, false);

		foreach (var spriteRenderer in spritesToHide)
		{
			if (spriteRenderer != null)
			{
				spriteRenderer.gameObject.SetActive(false);
				Object.Destroy(spriteRenderer.gameObject);
			}
		}
	}
}
