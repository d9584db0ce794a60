/*
 * Plays a reinforcement drop: after spawnDelay the coroutine shows the unit's spawn animation,
 * then hides it, spawns the real unit for the human side at this position, waits until the flare
 * animator leaves its spawn and idle states and enables fading. Update runs alongside, keeping
 * smoke and the light on only while the flare is idle. Disabling the object stops the sequence.
 */
using System.Collections;
using UnityEngine;

public class SpecOpsDrop : MonoBehaviour
{
	[SerializeField] private Animator flareAnimator;
	[SerializeField] private SpriteRenderer flareSprite;
	[SerializeField] private Animator spawnAnimator;
	[SerializeField] private CreatureTemplate.CreatureType unitID;
	[SerializeField] private float spawnDelay;
	[SerializeField] private FadingBattleFx fadingComponent;
	[SerializeField] private FxBlackSmoke smokePrefab;
	[SerializeField] private Transform smokeHolder;
	[SerializeField] private Animator lightAnimator;
	
	private Coroutine waitAndSpawn;
	private FxBlackSmoke smoke;


	private void OnEnable()
	{
		waitAndSpawn = StartCoroutine(WaitAndSpawn());
		lightAnimator.gameObject.SetActive(false);
	}

	private void OnDisable()
	{
		if (waitAndSpawn != null) {
			StopCoroutine(waitAndSpawn);
			waitAndSpawn = null;
		}
	}
	
	private void Update() {
		var being = flareAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == ClipData.HashIdle;
		// Smoke is created on entering the idle state and killed on leaving it.
		if (being != (smoke != null))
		{
			if (being) {
				smoke = Instantiate(smokePrefab, smokeHolder, false);
				smoke.transform.position += new Vector3(0,
					6, 0.1f);
			} else {
				smoke.Kill();
				smoke = null;
			}
		}
		
		lightAnimator.gameObject.SetActive(being);
	}

	private bool IsFlareAnimatorWorking()
	{
		var hash = flareAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
		return hash == ClipData.HashSpawn || hash == ClipData.HashIdle;
	}

	private IEnumerator WaitAndSpawn()
	{
		yield return new WaitForSeconds(spawnDelay);
		
		PlaySpawn();

		// ждём пока спсвн анимация отработает
		while (spawnAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) {
			yield return null;
		}
		spawnAnimator.gameObject.SetActive(false);

		HumanSpawner.Instance.SpawnUnit(unitID, transform.position.x, transform.position.z, 
			Spawner.TeamToDir(HumanSpawner.Instance.Team), Colors.DefaultUnitColor);

		while (IsFlareAnimatorWorking())
		{
			yield return WaitFor.FixedUpdate;
		}

		fadingComponent.enabled = true;
	}

	
	private void PlaySpawn()
	{
		spawnAnimator.gameObject.SetActive(true);

		CreatureTemplate.ApplyAnimOffsetY(unitID, spawnAnimator.transform);
		
		// The spawn animation uses the unit's own animator controller from its asset bundle,
		// started from frame zero.
		var unitData = (UnitDataScriptableObject) GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(unitID);

		spawnAnimator.runtimeAnimatorController = unitData.Animator;
		spawnAnimator.Play(ClipData.HashSpawn, 0, 0.0f);
	}
}
