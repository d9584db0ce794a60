/*
 * When created, spawns one to three crows at random, spaced-out points. All of them take off once,
 * on the first of these: a battle noise event, a trigger entry by a human, zombie or bandit unit
 * or by one of the listed object types, or a call to StartCrownsFly. On that first flight, flew is
 * set, the colliders object is destroyed and the noise subscription is dropped, so later triggers
 * do nothing. Crows leave one at a time in ascending x, or in reverse for zombies and bandits,
 * with pauses of 0.1 to 0.3 seconds.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZaltaTor.Battle;

#endregion

public class SittingCrowsPlace : MonoBehaviour
{
	#region Constants

	private const float CrowRadiusX = 15f;
	private const float CrowRadiusZ = 30f;
	private const int LeftBorder = -100;
	private const int RightBorder = -20;
	private const int MaxSittingCrowsCount = 3;

	#endregion

	#region Config

	[SerializeField] private SittingCrow sittingCrowPrefab;
	[SerializeField] private GameObject colliders;

	#endregion

	private bool flew;

	#region Runtime Data

	private List<SittingCrow> crows = new List<SittingCrow>();

	#endregion

	#region Cached Components

	#endregion

	#region Properties

	#endregion

	#region Unity API

	private void Awake()
	{
		SpawnSittingCrowns();
	}

	private void OnEnable()
	{
		Events.Instance.BattleNoise += OnBattleNoise;
	}

	private void OnDisable()
	{
		Events.Instance.BattleNoise -= OnBattleNoise;
	}

	#endregion

	#region Events Handlers

	#endregion

	#region Other Methods

	private bool IsCrowPositionSuitable(Vector3 pos)
	{
		foreach (var crow in crows)
		{
			var crowPos = crow.transform.position;
			var distX = pos.x - crowPos.x;
			var distZ = pos.z - crowPos.z;
			// This is a normalized ellipse test with half-axes 15 in x and 30 in z. A point 10
			// away in x and 20 away in z gives 0.44 + 0.44 = 0.89, which is inside the ellipse, so
			// the point is rejected.
			var res = distX * distX / CrowRadiusX / CrowRadiusX + distZ * distZ / CrowRadiusZ / CrowRadiusZ;
			if (res <= 1f)
			{
				return false;
			}
		}

		return true;
	}

	private Vector3 CreateNewCrowPoisition()
	{
		// The integer overload of Random.Range excludes its maximum, hence the + 1, so x is a
		// whole number from -100 to -20. z is a float from 20 to 92.
		var x = (float)Random.Range(LeftBorder, RightBorder + 1);
		var z = Random.Range(20f, 92f);
		return new Vector3(x, 0f, z);
	}

	private void SpawnSittingCrowns()
	{
		// The exclusive maximum gives 1, 2 or 3 crows.
		var crowsCount = Random.Range(1, 1 + MaxSittingCrowsCount);
		for (int i = 0; i < crowsCount; i++)
		{
			var pos = CreateNewCrowPoisition();
			while (!IsCrowPositionSuitable(pos))
			{
				pos = CreateNewCrowPoisition();
			}

			var crow = Instantiate(sittingCrowPrefab);
			crow.Init(this);
			crows.Add(crow);

			var tr = crow.transform;
			tr.position = pos;
		}

		// Sorting by x sets the take-off order used in CrownsFly.
		crows = crows.OrderBy(x => x.transform.position.x).ToList();
	}

	public void StartCrownsFly()
	{
		StartCoroutine(CrownsFly(1, true));
	}

	private IEnumerator CrownsFly(int sign, bool wasTouch)
	{
		if (!flew)
		{
			SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
			{
				m.FinalWave();
				return;
			});

			// The flag is set before the first yield, so any flight started after this point sees
			// it and does nothing.
			flew = true;
			Destroy(colliders);
			Events.Instance.BattleNoise -= OnBattleNoise;

			for (int i = 0; i < crows.Count; i++)
			{
				// Only touch-started flights pick a random direction for each crow; the other
				// paths use the given sign for every crow.
				if (wasTouch)
				{
					sign = Random.Range(0f, 1f) < .5f ? 1 : -1;
				}

				crows[i].StartFly(sign);

				yield return new WaitForSeconds(Random.Range(.1f, .3f));
			}
		}
	}

	private void OnBattleNoise(int noiseAmount)
	{
		StartCoroutine(CrownsFly(1, false));
	}

	#endregion

	#region Editor

	#endregion

	#region Debug

	#endregion

	#region Static secion

	private static readonly System.Type[] CrowsCollidableTypes = {
		typeof(BarrelDrop),
		typeof(GeneratorBehaviour),
		typeof(FireZoneEffect),
		typeof(MedkitBehaviour),
		typeof(TurretBehaviour)
	};

	private void OnTriggerEnter(Collider coll)
	{
		var cub = coll.GetComponent<CommonUnitBehaviour>();
		if (cub != null)
		{
			if (UnitsManager.IsHumanPerson(cub.CreatureType))
			{
				StartCoroutine(CrownsFly(1, false));
			}
			else if (UnitsManager.IsZombie(cub.CreatureType) || UnitsManager.IsBandit(cub.CreatureType))
			{
				// Reversing the x-sorted list makes the crow with the largest x leave first, all
				// flying with sign -1.
				crows.Reverse();
				StartCoroutine(CrownsFly(-1, false));
			}
		}
		else
		{
			for (int i = 0; i < CrowsCollidableTypes.Length; i++)
			{
				var item = coll.GetComponent(CrowsCollidableTypes[i]);
				if (item != null)
				{
					StartCoroutine(CrownsFly(1, true));
					return;
				}
			}
		}
	}

	public static void TrySpawn(SittingCrowsPlace prefab)
	{
		if (GameController.Settings.Mode != GameController.Mode.Campaign)
		{
			return;
		}

		// Only the values 0 to 39 of the 0 to 99 draw pass, a 40% chance, and only in campaign
		// mode.
		if (UnityEngine.Random.Range(0, 100) < 40)
		{
			Object.Instantiate(prefab);
		}
	}

	#endregion
}
