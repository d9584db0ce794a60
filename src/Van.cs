/*
 * Drives a van in battle. Unless it was opened before, it plays a shake clip and a kick sound
 * after random pauses of 10 to 180 seconds, until the player has clicked it twice. Each accepted
 * click plays the touch clip, and the second click also sets the animator's ready-to-open flag,
 * removes the listener and requests an extra reward. When the animation event handler fires, the
 * van spawns the entries of its extra zombie list, then the mission reward's items and parts as
 * loot effects nearby.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

#endregion

public class Van : MonoBehaviour
{
	#region Constants

	private const float ExtraSpawnRadiusX = 25f;
	private const float ExtraSpawnMinZ = 65f;

	private const float MinPauseTime = 10f;
	private const float MaxPauseTime = 180f;

	#endregion

	#region Config

	[SerializeField] private Animator animator;
	[SerializeField] private ZombieSpawner extraZombiesSpawner;
	[SerializeField] private AnimationEventHandler handler;
	[SerializeField] private SpriteRenderer carcassRend;
	[SerializeField] private Sprite openedDoorsSprite;
	[SerializeField] private Button vanButton;

	#endregion

	private MissionInfo info;
	private int touches;

	#region Runtime Data

	private List<DeckItem> extraZombies = new List<DeckItem>();

	#endregion

	/// <summary>
	/// An already-opened van only shows the open-doors sprite with its animator off; no click
	/// listener or shake is set up for it.
	/// </summary>
	public void Init(bool isOpenedBefore, MissionInfo info)
	{
		this.info = info;
		if (isOpenedBefore)
		{
			animator.enabled = false;
			carcassRend.sprite = openedDoorsSprite;
		}
		else
		{
			vanButton.onClick.AddListener(OnVanDoorsClicked);

			StartCoroutine(DoShake());
		}
	}

	#region Unity API

	private void Awake()
	{
		// The callback is set here and cleared in OnDestroy, so the handler does not keep a link
		// to a destroyed van.
		handler.AnimationEvent = OnAnimationEnded;
	}

	#endregion

	#region Other Methods

	private bool IsClipEnded()
	{
		// normalizedTime on layer 0 reaches 1 once the current clip has played through. Clicks
		// made before that, or while tutorial stripes are shown, are ignored.
		return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
	}

	private void OnVanDoorsClicked()
	{
		if (IsClipEnded() && !TutorialManager.IsStripesAreShown)
		{
			touches++;

			SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
			{
				m.PlayVanKick();
				return;
			});

			if (touches == 2)
			{
				animator.SetBool("isReadyToOpen", true);
				vanButton.onClick.RemoveAllListeners();
				GameController.Instance.ExtraCarsManager.SetNeedExtraReward();
			}

			// Restarts the Touch state on layer 0 on every accepted click, including the second.
			animator.Play("Touch", 0, 0.0001f);
		}
	}

	private void OnAnimationEnded()
	{
		StartCoroutine(ExtraSpawn());
	}

	#endregion

	#region Result Rewards

	private IEnumerator DoShake()
	{
		var pauseTime = UnityEngine.Random.Range(MinPauseTime, MaxPauseTime);
		float cutoffTime = Time.fixedTime + pauseTime;

		// The pause is measured in fixed time, waiting one fixed update per step.
		while (Time.fixedTime < cutoffTime)
		{
			yield return WaitFor.FixedUpdate;
		}

		// touches is checked only after a full pause, so the loop ends at the first check after
		// the second click.
		while (touches < 2)
		{
			animator.Play("Touch_Cycle", 0, 0.0001f);
			SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
			{
				m.PlayVanKick();
				return;
			});

			do
			{
				yield return WaitFor.FixedUpdate;
			}
			while (!IsClipEnded());

			pauseTime = UnityEngine.Random.Range(MinPauseTime, MaxPauseTime);
			cutoffTime = Time.fixedTime + pauseTime;
			while (Time.fixedTime < cutoffTime)
			{
				yield return WaitFor.FixedUpdate;
			}
		}
	}

	private IEnumerator ExtraSpawn()
	{
		IEnumerator spawningTask = SpawnExtraZombies();
		while (spawningTask.MoveNext())
		{
			yield return spawningTask.Current;
		}

		spawningTask = SpawnExtraItems();
		while (spawningTask.MoveNext())
		{
			yield return spawningTask.Current;
		}
	}

	private Vector3 GetRandomExtraPosition()
	{
		var ourPos = transform.position;
		// x lies within 25 of the van's x, z runs from 65 to 92, and y is 0.
		var result = new Vector3(UnityEngine.Random.Range(ourPos.x - ExtraSpawnRadiusX, transform.position.x + ExtraSpawnRadiusX), 0f,
			UnityEngine.Random.Range(ExtraSpawnMinZ, 92f));
		return result;
	}

	private IEnumerator SpawnExtraZombies()
	{
		foreach (var zombie in extraZombies)
		{
			var spawnPos = GetRandomExtraPosition();
			extraZombiesSpawner.NextPosition = spawnPos;
			extraZombiesSpawner.Type = zombie;
			extraZombiesSpawner.ScheduleSpawn();

			yield return new WaitForSeconds(UnityEngine.Random.Range(.5f, 1f));
		}
	}

	private IEnumerator SpawnExtraItems()
	{
		var reward = GameManager.Instance.GetReward(info, true);

		// Items and parts are merged into one sequence of objects, items first, because SpawnItem
		// accepts either kind.
		var items = reward.Items.Select(i => (object)i)
			.Concat(reward.Parts.Select(p => (object)p));

		foreach (var item in items)
		{
			SpawnItem(item);
			// A new loot effect appears every 1.5 seconds.
			yield return new WaitForSeconds(1.5f);
		}
	}

	private void SpawnItem(object key)
	{
		var spawnPos = GetRandomExtraPosition();
		var fx = Instantiate(GameController.Instance.BattleEffects.FxLootItem);
		fx.Init(key, 1, 1.5f, false);
		fx.transform.position = spawnPos;
	}

	#endregion

	private void OnDestroy()
	{
		handler.AnimationEvent = null;
	}
}
