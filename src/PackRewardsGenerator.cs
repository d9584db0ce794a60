/*
 * Draws a pack's rewards from a PossibleRewards table by seeded weighted pick, caps how many
 * random-paint rewards come out, and then forces guaranteed entries into the result. Prepare
 * copies and filters the table, Next runs once per slot and drops paint entries once enough paints
 * have been drawn, and Complete rewrites the owner's InternalTempStash before clearing its state,
 * so the calls must come in that order.
 */
using System.Collections.Generic;
using System.Linq;

public class PackRewardsGenerator : PossibleRewards.IGenerator
{
	/// <summary>
	/// Working copy of the table, so removals here leave the owning PossibleRewards data untouched.
	/// </summary>
	private List<PossibleRewards.ConfigData> selectedForGenerate;

	private DropManager.RandomSeed seed;

	private bool paintRewardsRemoved;

	/// <summary>
	/// Sum of RandomPaints over the picks so far. Prepare rejects values above 1, so this counts
	/// paint picks.
	/// </summary>
	private int generatedPaints;

	private int maxCount;

	public void Prepare(PossibleRewards rewards, DropManager.RandomSeed seed, int maxCount)
	{
		paintRewardsRemoved = false;
		generatedPaints = 0;
		this.maxCount = maxCount;
		selectedForGenerate = new List<PossibleRewards.ConfigData>(rewards.Data);
		if (!BuffManager.Instance.IsFeatureAvailable)
		{
			selectedForGenerate.RemoveAll((PossibleRewards.ConfigData r) => r.Reward.TotalBuffs > 0);
		}
		if (selectedForGenerate.Count == 0)
		{
			throw new System.Exception("Rewards generation for packs failed because all rewards were removed by filters");
		}
		foreach (PossibleRewards.ConfigData item in selectedForGenerate)
		{
			if (item.Reward.RandomPaints > 1)
			{
				throw new System.Exception("Reward with RandomPaints > 1 unavailable");
			}
		}
		this.seed = seed;
	}

	public PossibleRewards.ConfigData Next(PossibleRewards rewards)
	{
		// Example: if two paints are ready to unlock, the call after the second paint pick strips
		// every paint entry, and this happens only once per run.
		if (!paintRewardsRemoved && generatedPaints >= PaintManager.Instance.GetRandomPaintsCountReadyToUnlock())
		{
			for (int num = selectedForGenerate.Count - 1; num >= 0; num--)
			{
				PossibleRewards.ConfigData configData = selectedForGenerate[num];
				if (configData.Reward.RandomPaints > 0)
				{
					selectedForGenerate.RemoveAt(num);
				}
			}
			paintRewardsRemoved = true;
		}
		// Null tells GenerateList to skip the slot, so the result can be shorter than requested.
		if (selectedForGenerate.All((PossibleRewards.ConfigData d) => d.Weight == 0))
		{
			return null;
		}
		PossibleRewards.ConfigData result = DropManager.Instance.GenerateBySeed(selectedForGenerate.Count, (int i) => selectedForGenerate[i], (int i) => selectedForGenerate[i].Weight, seed);
		generatedPaints += result.Reward.RandomPaints;
		return result;
	}

	public void Complete(PossibleRewards rewards)
	{
		EnsureGuaranteedRewards(rewards);
		selectedForGenerate = null;
		seed = DropManager.RandomSeed.None;
	}

	private void EnsureGuaranteedRewards(PossibleRewards rewards)
	{
		List<PossibleRewards.ConfigData> internalTempStash = rewards.InternalTempStash;
		List<PossibleRewards.ConfigData> list = selectedForGenerate.Where((PossibleRewards.ConfigData r) => r.Guaranteed).ToList();
		list.RemoveAll((PossibleRewards.ConfigData r) => internalTempStash.Contains(r));
		if (list.Count == 0)
		{
			return;
		}
		List<int> list2 = new List<int>();
		for (int i = 0; i < internalTempStash.Count; i++)
		{
			if (internalTempStash[i].Reward.TotalRandomItems != 0 && !internalTempStash[i].Guaranteed)
			{
				list2.Add(i);
			}
		}
		// Fallbacks run in this order: append while under maxCount, else overwrite a random
		// non-guaranteed slot holding random items, else any non-guaranteed slot, else append past
		// maxCount. Example: with maxCount 3 and three drawn picks, one pick is replaced.
		foreach (PossibleRewards.ConfigData item in list)
		{
			if (internalTempStash.Count < maxCount)
			{
				internalTempStash.Add(item);
				continue;
			}
			if (list2.Count > 0)
			{
				int index = DropManager.Instance.RandomInt(0, list2.Count, seed);
				int index2 = list2[index];
				// Removing the used index stops two guaranteed entries landing on the same slot.
				list2.RemoveAt(index);
				internalTempStash[index2] = item;
				continue;
			}
			List<int> list3 = new List<int>();
			for (int j = 0; j < internalTempStash.Count; j++)
			{
				if (!internalTempStash[j].Guaranteed)
				{
					list3.Add(j);
				}
			}
			if (list3.Count > 0)
			{
				int index3 = DropManager.Instance.RandomInt(0, list3.Count, seed);
				int index4 = list3[index3];
				internalTempStash[index4] = item;
			}
			else
			{
				internalTempStash.Add(item);
			}
		}
	}
}
