/*
 * Holds one entry for each replic type: a localization key prefix, a chance out of 100 and the
 * number of numbered variants. From these it hands out random localized lines. The single instance
 * is built when the class is first used. Its constructor reads the game mode at that moment and
 * counts the localization keys then present, so both the chances and the counts stay fixed
 * afterwards.
 */
#region Using Directives

using System.Collections.Generic;
using UnityEngine;

#endregion

public class UnitReplics
{
	#region Static Section

	private static UnitReplics instance = new UnitReplics();

	/// <summary>
	/// Chance is out of 100. Count is filled in by AddInfo with the number of consecutive keys
	/// Prefix0, Prefix1 and so on.
	/// </summary>
	public class ReplicInfo
	{
		public ReplicType Type { get; set; }
		public string Prefix { get; set; }
		public int Chance { get; set; }

		public int Count { get; set; }
	}

	public enum ReplicType
	{
		HumanReload,
		HumanMelee,
		HumanShoot,
		HumanDead,
		HumanMeleeKill,
		HumanStartPVP,

		BanditReload,
		BanditMelee,
		BanditShoot,
		BanditDead,
		BanditMeleeKill,
		BanditYouShellNotPass,
		BanditTruckSpawner,

		SoldierCapSpecial,

		Radio,

		// The names the units use for the same lines.
		HumanMeleeSwing = HumanMelee,
		HumanDeath = HumanDead,
		BanditMeleeSwing = BanditMelee,
		BanditDeath = BanditDead
	}

	#endregion

	/// <summary>
	/// Keyed by enum value, one entry per type; the constructor fills every value of ReplicType.
	/// </summary>
	private SortedList<ReplicType, ReplicInfo> infos;

	private UnitReplics()
	{
		infos = new SortedList<ReplicType, ReplicInfo>();

		var rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.HumanStartPVP;
		rinfo.Prefix = "replic.onStartPVP";
		// The start-of-PvP line has a 1% chance in PvP and never plays in other modes.
		rinfo.Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 1 : 0;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.HumanReload;
		rinfo.Prefix = "replic.onreload";
		// Across the human types, PvP doubles the chance, here 10% instead of 5%.
		rinfo.Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 10 : 5;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.HumanMelee;
		rinfo.Prefix = "replic.onmelee";
		rinfo.Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 4 : 2;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.HumanShoot;
		rinfo.Prefix = "replic.aftershot";
		rinfo.Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 8 : 4;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.HumanDead;
		rinfo.Prefix = "replic.ondead";
		rinfo.Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 4 : 2;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.HumanMeleeKill;
		rinfo.Prefix = "replic.onmeleekill";
		rinfo.Chance = GameController.Settings.Mode == GameController.Mode.PvP ? 6 : 3;
		AddInfo(rinfo);


		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.BanditReload;
		rinfo.Prefix = "replic.b.onreload";
		rinfo.Chance = 7;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.BanditMelee;
		rinfo.Prefix = "replic.b.onmelee";
		rinfo.Chance = 4;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.BanditShoot;
		rinfo.Prefix = "replic.b.aftershot";
		rinfo.Chance = 7;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.BanditDead;
		rinfo.Prefix = "replic.b.ondead";
		rinfo.Chance = 12;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.BanditMeleeKill;
		rinfo.Prefix = "replic.b.onmeleekill";
		rinfo.Chance = 4;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.BanditYouShellNotPass;
		rinfo.Prefix = "replic.b.youShallNotPass";
		// A chance of 100 always passes, because every roll from 0 to 99 is below it.
		rinfo.Chance = 100;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.BanditTruckSpawner;
		rinfo.Prefix = "replic.b.truckSpawner";
		rinfo.Chance = 100;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.SoldierCapSpecial;
		rinfo.Prefix = "replic.h.soldierCap.special";
		rinfo.Chance = 100;
		AddInfo(rinfo);

		rinfo = new ReplicInfo();
		rinfo.Type = ReplicType.Radio;
		rinfo.Prefix = "replic.radio";
		rinfo.Chance = 100;
		AddInfo(rinfo);
	}

	public static UnitReplics Instance
	{
		get { return instance; }
	}

	public SortedList<ReplicType, ReplicInfo> Infos
	{
		get { return infos; }
	}

	/// <summary>
	/// Has no body. Calling it through Instance makes sure the instance has been built by then.
	/// </summary>
	public void Init()
	{
	}

	private void AddInfo(ReplicInfo info)
	{
		var key = info.Prefix;
		int i = 0;
		// Counting stops at the first missing index, so if only keys 0, 1 and 3 exist, Count is 2
		// and variant 3 is never chosen. SortedList.Add throws if the same Type is added twice.
		while (LocalizationManager.Instance.Contains(key + i))
		{
			i++;
		}

		info.Count = i;
		infos.Add(info.Type, info);
	}

	public string GetReplic(ReplicType type)
	{
		var info = infos[type];

		// The roll is 0 to 99, so Chance 5 passes only on rolls 0 to 4. Because this check comes
		// first, a type with no variants warns only when its roll passes.
		if (info.Chance <= UnityEngine.Random.Range(0, 100))
		{
			return null;
		}

		if (info.Count == 0)
		{
			Debug.LogWarning("Replic not found: " + type);
			return null;
		}

		// The exclusive maximum picks one of the indices 0 to Count - 1.
		int id = UnityEngine.Random.Range(0, info.Count);
		var text = LocalizationManager.Instance.Get(info.Prefix + id);
		return text;
	}

	/// <summary>
	/// Gets a specific variant with no chance roll and no check of index against Count.
	/// </summary>
	public string GetReplic(ReplicType type, int index)
	{
		var info = infos[type];
		var text = LocalizationManager.Instance.Get(info.Prefix + index);
		return text;
	}
}
