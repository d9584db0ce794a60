/*
 * Shows a roulette prize as chests. Init clones and resolves the current reward, splits it into
 * parts and spawns one chest per part at layout positions. It raises ReadyToClaim once every chest
 * is opened. Spawning clears the manager's pending reward and turns the canvas fade on; Clear
 * turns the fade off and destroys the chests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RouletteRewardChestPlace : Roulette.IRewardController {
	public event Action ReadyToClaim = delegate { };
	public event Roulette.ToggleCanvasFadeDelegate ToggleCanvasFade = delegate { };

	private const float ChestOffsetY = 21.0f;

	/// <summary>
	/// Fixed layouts for one to four chests; any other count falls back to a circle.
	/// </summary>
	private static readonly List<Vector3[]> ChestsPositions = new List<Vector3[]> {
		new Vector3[] { // One
			new Vector3(0.0f, ChestOffsetY, 0.0f)
		},
		new Vector3[] { // Two
			new Vector3(-76.0f, 15.0f, 0.0f),
			new Vector3(+76.0f, 15.0f, 0.0f),
		},
		new Vector3[] { // Three
			new Vector3(0.0f, +89.0f, 0.0f),
			new Vector3(-90.0f, -42.0f, 0.0f),
			new Vector3(+90.0f, -42.0f, 0.0f)
		},
		new Vector3[] { // Four
			new Vector3(+90.0f, +89.0f, 0.0f),
			new Vector3(-90.0f, +89.0f, 0.0f),
			new Vector3(+90.0f, -89.0f, 0.0f),
			new Vector3(-90.0f, -89.0f, 0.0f),
		}
	};

	private ChestPlace chestPlace;

	/// <summary>
	/// Example for 5 chests: the step is 72 degrees. The first chest sits at (100, 21) and the
	/// second at about (30.9, 116.1). A count of 0 yields an empty array.
	/// </summary>
	public static Vector3[] GetChestsPositions(int count) {
		Vector3[] positions = ChestsPositions.FirstOrDefault(c => c.Length == count);
		if (positions == null) {
			positions = new Vector3[count];
			float rad = 2.0f * Mathf.PI / count;
			for (int i = 0; i < count; i++) {
				float angle = i * rad;
				float x = Mathf.Cos(angle) * 100.0f;
				float y = Mathf.Sin(angle) * 100.0f + ChestOffsetY;
				positions[i] = new Vector3(x, y, 0.0f);
			}
		}
		return positions;
	}

	public void Init(Roulette.RewardOptions options, bool animate) {
		chestPlace = GameObject.Instantiate(options.AssetScriptable.PrefabChestPlace, options.HolderChestPlace, false);

		// Cloned so that resolving random parts does not change the configured reward.
		QuestReward curReward = options.GetCurrentReward().Clone();
		// Taken before Resolve. When nothing is random, chests open without manual taps and do not
		// animate their move.
		bool noRandom = curReward.TotalRandomItems == 0 && curReward.RandomBuffs == 0 && curReward.RandomPaints == 0;

		curReward.Resolve(DropManager.RandomSeed.Roulette, null);

		List<QuestReward> rewardsSplit = QuestRewardSplit.Split(curReward);

		chestPlace.AllChestsOpened += () => ReadyToClaim();

		chestPlace.Prepare();
		chestPlace.SkipManualOpen = noRandom;
		chestPlace.AnimateChestsMove = noRandom ? false : animate;
		chestPlace.GiveRewardAndSpawnChests(
			rewardsSplit, GetChestsPositions(rewardsSplit.Count), DropManager.RandomSeed.Roulette);
		// Once the chests are spawned the prize no longer counts as pending, so a reload will not
		// restore the spin.
		RouletteManager.Instance.ClearNextReward();
		ToggleCanvasFade(true);
	}

	public void Give() {
		chestPlace.SendAllRewards(true);
	}

	public void Clear() {
		ToggleCanvasFade(false);
		GameObject.Destroy(chestPlace.gameObject);
		chestPlace = null;
	}
}
