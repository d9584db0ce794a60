/*
 * Holds a config-loaded table of weighted, optionally guaranteed rewards and turns it into
 * concrete rewards in two stages. Init must run before LoadItems, which fills the table.
 * GenerateList then drives the assigned Generator through Prepare, one Next per slot and Complete,
 * and collects the picks into InternalTempStash, which a generator may rewrite during Complete.
 * Resolve hands the picked entries to the assigned Resolver to get QuestReward objects.
 */
using System.Collections.Generic;
using System.Linq;

public class PossibleRewards : CommonReader
{
	public enum LoadMode
	{
		None,
		SimpleList,
		RewardWeightColumns
	}

	public interface IGenerator
	{
		void Prepare(PossibleRewards rewards, DropManager.RandomSeed seed, int maxCount);

		ConfigData Next(PossibleRewards rewards);

		void Complete(PossibleRewards rewards);
	}

	public interface IResolver
	{
		List<QuestReward> Resolve(List<ConfigData> configData, DropManager.RandomSeed seed);
	}

	public class ConfigData
	{
		private QuestReward reward;

		public int ID { get; private set; }

		/// <summary>
		/// Both the constructor and this getter go through Clone, so callers receive a clone
		/// instead of the stored instance.
		/// </summary>
		public QuestReward Reward
		{
			get
			{
				return reward.Clone();
			}
			private set
			{
				reward = value;
			}
		}

		public int Weight { get; private set; }

		public bool Guaranteed { get; private set; }

		public ConfigData(int id, QuestReward reward, int weight, bool guaranteed)
		{
			ID = id;
			Reward = reward.Clone();
			Weight = weight;
			Guaranteed = guaranteed;
		}
	}

	/// <summary>
	/// Draws with replacement: every Next picks from the full table by weight, so the same entry
	/// can repeat.
	/// </summary>
	public class SimpleRewardGenerator : IGenerator
	{
		private DropManager.RandomSeed seed;

		public void Prepare(PossibleRewards rewards, DropManager.RandomSeed seed, int maxCount)
		{
			if (rewards.HaveGuaranteed)
			{
				throw new System.Exception("Generator does not support guaranteed rewards");
			}
			this.seed = seed;
		}

		public ConfigData Next(PossibleRewards rewards)
		{
			return DropManager.Instance.GenerateBySeed(rewards.Count, (int i) => rewards.RewardAt(i), (int i) => rewards.RewardAt(i).Weight, seed);
		}

		public void Complete(PossibleRewards rewards)
		{
			seed = DropManager.RandomSeed.None;
		}
	}

	/// <summary>
	/// Draws without replacement from a per-run copy. Next throws once more picks are requested
	/// than the table has entries.
	/// </summary>
	public class StashRewardGenerator : IGenerator
	{
		private List<ConfigData> rewardsStash;

		private DropManager.RandomSeed seed;

		public void Prepare(PossibleRewards rewards, DropManager.RandomSeed seed, int maxCount)
		{
			if (rewards.HaveGuaranteed)
			{
				throw new System.Exception("Generator does not support guaranteed rewards");
			}
			rewardsStash = new List<ConfigData>(rewards.Data);
			this.seed = seed;
		}

		public ConfigData Next(PossibleRewards rewards)
		{
			if (rewardsStash == null)
			{
				throw new System.Exception(DebugUtils.Trace("Stash is null"));
			}
			if (rewardsStash.Count == 0)
			{
				throw new System.Exception(DebugUtils.Trace("Stash is empty"));
			}
			// The identity selector makes the weighted pick return a position, which is then
			// removed from the stash.
			int index = DropManager.Instance.GenerateBySeed(rewardsStash.Count, (int i) => i, (int i) => rewardsStash[i].Weight, seed);
			ConfigData result = rewardsStash[index];
			rewardsStash.RemoveAt(index);
			return result;
		}

		public void Complete(PossibleRewards rewards)
		{
			rewardsStash = null;
			seed = DropManager.RandomSeed.None;
		}
	}

	public class SimpleResolver : IResolver
	{
		public bool ExcludeItems { get; set; }

		public List<QuestReward> Resolve(List<ConfigData> configData, DropManager.RandomSeed seed)
		{
			List<QuestReward> list = configData.Select((ConfigData c) => c.Reward).ToList();
			List<QuestReward> list2 = new List<QuestReward>(list.Count);
			foreach (QuestReward item in list)
			{
				// Resolve gets the output list built so far only when ExcludeItems is set or the
				// reward has random paints. That list holds only earlier entries, because each
				// item is added after its own Resolve.
				if (ExcludeItems || item.RandomPaints != 0)
				{
					item.Resolve(seed, list2);
				}
				else
				{
					item.Resolve(seed, null);
				}
				list2.Add(item);
			}
			return list2;
		}
	}

	private List<ConfigData> data;

	private LoadMode loadMode;

	public IEnumerable<ConfigData> Data => data;

	public IEnumerable<QuestReward> QuestRewardsClone => data.Select((ConfigData c) => c.Reward.Clone());

	public int Count => data.Count;

	public bool HaveGuaranteed { get; private set; }

	public IGenerator Generator { get; set; }

	public IResolver Resolver { get; set; }

	public List<ConfigData> InternalTempStash { get; private set; }

	public PossibleRewards(string itemPrefix)
		: base(itemPrefix)
	{
	}

	public void Init(LoadMode loadMode)
	{
		data = new List<ConfigData>();
		this.loadMode = loadMode;
	}

	public ConfigData RewardAt(int index)
	{
		return data[index];
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		// Keys are numbered from 1 (prefix_1, prefix_2, ...) and reading stops at the first
		// missing number, so a gap hides every later entry.
		int i = 0;
		while (true)
		{
			i++;
			switch (loadMode)
			{
			case LoadMode.RewardWeightColumns:
			{
				Dictionary<string, object> values = GetValues(dict, $"{base.ItemPrefix}_{i}", warn: false);
				if (values == null)
				{
					break;
				}
				object value;
				// A missing Weight defaults to 1 and a missing Guaranteed to false.
				if (!values.TryGetValue("Weight", out value))
				{
					value = 1;
				}
				object value2;
				if (!values.TryGetValue("Guaranteed", out value2))
				{
					value2 = false;
				}
				PushData(i, values["Reward"], value, value2);
				continue;
			}
			case LoadMode.SimpleList:
			{
				object value5 = GetValue(dict, $"{base.ItemPrefix}_{i}", null, false);
				if (value5 == null)
				{
					break;
				}
				PushData(i, value5, 1, false);
				continue;
			}
			default:
				throw new System.Exception($"Unexpected load mode: {loadMode}");
			}
			// Reached only from the inner breaks, and ends the while loop on a missing key.
			break;
		}
		return true;
	}

	private void PushData(int id, object reward, object weight, object guaranteed)
	{
		// Values are converted through their string form, so a weight stored as text or as a
		// number both parse, while non-numeric text makes Convert throw.
		ConfigData configData = new ConfigData(id, QuestReward.Parse(reward.ToString(), null), System.Convert.ToInt32(weight.ToString()), System.Convert.ToBoolean(guaranteed.ToString()));
		if (configData.Guaranteed)
		{
			// Only ClearLoadedItems resets this flag, so one guaranteed row marks the whole table.
			HaveGuaranteed = true;
		}
		data.Add(configData);
	}

	public override void ClearLoadedItems()
	{
		HaveGuaranteed = false;
		data.Clear();
	}

	public ConfigData GenerateOne(DropManager.RandomSeed seed)
	{
		List<ConfigData> list = GenerateList(1, seed);
		// First throws on an empty list, which happens when the generator returns null for the
		// only slot.
		return list.First();
	}

	public List<ConfigData> GenerateList(int count, DropManager.RandomSeed seed)
	{
		// A fresh stash is made for each call. It stays visible to the generator until Complete
		// returns, and is then detached and returned.
		InternalTempStash = new List<ConfigData>();
		Generator.Prepare(this, seed, count);
		for (int i = 0; i < count; i++)
		{
			ConfigData configData = Generator.Next(this);
			if (configData != null)
			{
				InternalTempStash.Add(configData);
			}
		}
		Generator.Complete(this);
		List<ConfigData> internalTempStash = InternalTempStash;
		InternalTempStash = null;
		return internalTempStash;
	}

	public List<QuestReward> Resolve(List<ConfigData> configData, DropManager.RandomSeed seed)
	{
		return Resolver.Resolve(configData, seed);
	}
}
