/*
 * Holds the fixed stats of one creature kind: cost, cooldown, unlock condition, health, shield,
 * resistances, melee, poison and ranged damage, speed, morale and related values. CreatureType
 * numbers every kind in separate ranges bounded by Begin and End markers, and AllUnitIds walks
 * those ranges. TryGetBehaviourType picks the component class that drives a kind in battle. It
 * looks first in a fixed table, then decides by category through UnitsManager, loading the kind's
 * template when a human or bandit must be told apart by its weapon. ParseUnit turns config names
 * into kinds, and the nested CostInfo and UnitBuyCondition wrap the price and the unlock rule.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZaltaTor.Battle;

public class CreatureTemplate
{
   /// <summary>
   /// Kinds are grouped in ranges: each Begin marker sits just below its first member and each End
   /// marker one past its last, and AllUnitIds yields every value in between. A new kind has to
   /// take the next free number before its range's End, and that End must move up by one. Otherwise
   /// AllUnitIds skips the new kind or yields a number with no name.
   /// </summary>
   public enum CreatureType
   {
      /// <summary>
      /// None and HumanPeopleBegin share the value 0, so they compare equal and either name parses
      /// to the same kind.
      /// </summary>
      None = 0,
      HumanPeopleBegin = 0,
      h_naked = 1,
      h_farmer = 2,
      h_charlotte = 3,
      h_builder = 4,
      h_carlos = 5,
      h_omon = 6,
      h_sheriff = 7,
      h_chopper = 8,
      h_policeman = 9,
      h_base = 10,
      h_cop = 11,
      h_welder = 12,
      h_puke = 13,
      h_cheechmarin = 14,
      h_glenn = 15,
      h_firefighter = 16,
      h_flamethrower = 17,
      h_jailer = 18,
      h_jailerrifle = 19,
      h_ballisticShielder = 20,
      h_soldierCap = 21,
      h_medic = 22,
      h_judi = 23,
      h_grenader = 24,
      h_saw = 25,
      h_guard = 26,
      h_sonya = 27,
      h_berserker = 28,
      h_mechanic = 29,
      h_sniper = 30,
      h_lester = 31,
      h_hero = 32,
      h_heavyGuard = 33,
      h_specops = 34,
      h_austin = 35,
      h_swat = 36,
      h_lightSoldier = 37,
      h_agent = 38,
      h_carol = 39,
      h_queen = 40,
      HumanPeopleEnd = 41,
      HumanItemsBegin = 100,
      item_barrel = 101,
      item_medkit = 102,
      item_generator = 103,
      item_red_barrel = 104,
      item_bomb = 105,
      item_molotov = 106,
      item_nitrogen = 107,
      item_grenade = 108,
      item_turret = 109,
      HumanItemsEnd = 110,
      ZombiesBegin = 200,
      z_naked = 201,
      z_nakedRun = 202,
      z_puke = 203,
      z_cop = 204,
      z_boomer = 205,
      z_hunter = 206,
      z_builder = 207,
      z_witch = 208,
      z_skeleton = 209,
      z_smoker = 210,
      z_base = 211,
      z_yellow = 212,
      z_boss = 213,
      z_soldierfat = 214,
      z_bulletproof = 215,
      z_cheechmarin = 216,
      z_copsmall = 217,
      z_megavolt = 218,
      z_blackSkeleton = 219,
      z_kamikaze = 220,
      z_yellowFat = 221,
      z_shielder = 222,
      z_demon = 223,
      z_firefighter = 224,
      z_skeletonMillitary = 225,
      z_undead = 226,
      z_necromancer = 227,
      z_paramedic = 228,
      z_freehugs = 229,
      z_dog = 230,
      z_chinese = 231,
      z_girl = 232,
      z_chineseExpl = 233,
      z_monk = 234,
      z_rotten = 235,
      z_psy = 236,
      z_preAlien = 237,
      z_skeletonSapper = 238,
      z_putrid = 239,
      z_sphere = 240,
      z_offal = 241,
      z_alienNaked = 242,
      z_alienNakedRun = 243,
      z_alienCop = 244,
      z_insect = 245,
      z_egg = 246,
      z_preEgg = 247,
      z_pumpkinNaked = 248,
      z_pumpkinNakedRun = 249,
      z_chopper = 250,
      z_swat = 251,
      z_builderRun = 252,
      z_soldier = 253,
      z_xmasCop = 254,
      z_xmasNaked = 255,
      z_xmasNakedRun = 256,
      z_xmasGirl = 257,
      z_heavyGuard = 258,
      z_prisoner = 259,
      z_prisonerLocusts = 260,
      z_cephalopoda = 261,
      z_twins = 262,
      z_crank = 263,
      ZombiesEnd = 264,
      BanditsBegin = 300,
      b_naked = 301,
      b_farmer = 302,
      b_builder = 303,
      b_cap = 304,
      b_crazy = 305,
      b_biker = 306,
      BanditsEnd = 307,
      SpecialHumansBegin = 400,
      h_bill = 401,
      b_bill = 402,
      SpecialHumansEnd = 403,
      UncollectibleHumansBegin = 500,
      h_glenn2 = 501,
      h_agent002 = 502,
      h_toadstool = 503,
      UnCollectibleHumansEnd = 504,
      /// <summary>
      /// The daily quest counts a kill of a kind from IceLord to Executor twice. The range lies past
      /// every other kind; no template or behaviour of this build uses these two.
      /// </summary>
      IceLord = 600,
      Executor = 601
   }

   public enum CreatureUpgradeCategory
   {
      None,
      Regular,
      Golden
   }
	
   public enum CreatureGender
   {
      None,
      Male,
      Female
   }

	/// <summary>
	/// Kinds listed here get their behaviour class directly; all others fall back to the category
	/// rules in TryGetBehaviourType. Several kinds share one class: h_judi and h_hero, z_naked and
	/// z_puke, z_undead and z_soldier, h_grenader and h_queen. b_crazy, a bandit, gets
	/// ZombieBehaviour instead of the bandit fallback. A key listed twice makes the initializer
	/// throw when the class is first used.
	/// </summary>
	private static readonly Dictionary<CreatureType, Type> Behaviours = new Dictionary<CreatureType, Type>
	{
		{ CreatureType.h_charlotte, typeof(Charlotte) },
		{ CreatureType.h_flamethrower, typeof(FlamethrowerBehaviour) },
		{ CreatureType.h_soldierCap, typeof(SoldierCapBehaviour) },
		{ CreatureType.h_medic, typeof(MedicBehaviour) },
		{ CreatureType.h_grenader, typeof(GrenaderBehaviour) },
		{ CreatureType.h_saw, typeof(SawBehaviour) },
		{ CreatureType.h_mechanic, typeof(MechanicBehaviour) },
		{ CreatureType.h_judi, typeof(DodgeableBehaviour) },
		{ CreatureType.h_hero, typeof(DodgeableBehaviour) },
		{ CreatureType.h_specops, typeof(SpecopsBehaviour) },
		{ CreatureType.h_heavyGuard, typeof(HeavyGuardBehaviour) },
		{ CreatureType.h_chopper, typeof(HumanChopperBehaviour) },
		{ CreatureType.h_cop, typeof(HumanCopBehaviour) },
		{ CreatureType.h_agent, typeof(AgentBehaviour) },
		{ CreatureType.h_carol, typeof(CarolBehaviour) },
		{ CreatureType.h_toadstool, typeof(HumanBehaviour) },
		{ CreatureType.h_queen, typeof(GrenaderBehaviour) },
		{ CreatureType.z_witch, typeof(WitchBehaviour) },
		{ CreatureType.z_boomer, typeof(BoomerBehaviour) },
		{ CreatureType.z_boss, typeof(BossBehaviour) },
		{ CreatureType.z_megavolt, typeof(MegavoltBehaviour) },
		{ CreatureType.z_smoker, typeof(SmokerBehaviour) },
		{ CreatureType.z_kamikaze, typeof(KamikazeBehaviour) },
		{ CreatureType.z_yellowFat, typeof(YellowFatBehaviour) },
		{ CreatureType.z_shielder, typeof(ShielderBehaviour) },
		{ CreatureType.z_demon, typeof(DemonBehaviour) },
		{ CreatureType.z_cop, typeof(CopBehaviour) },
		{ CreatureType.z_undead, typeof(UndeadBehaviour) },
		{ CreatureType.z_necromancer, typeof(NecromancerBehaviour) },
		{ CreatureType.z_naked, typeof(PukeBehaviour) },
		{ CreatureType.z_puke, typeof(PukeBehaviour) },
		{ CreatureType.z_freehugs, typeof(TutorialZombieBehaviour) },
		{ CreatureType.z_dog, typeof(DogBehaviour) },
		{ CreatureType.z_psy, typeof(PsyBehaviour) },
		{ CreatureType.z_preAlien, typeof(PreAlienBehaviour) },
		{ CreatureType.z_putrid, typeof(PutridBehaviour) },
		{ CreatureType.z_sphere, typeof(SphereBehaviour) },
		{ CreatureType.z_alienCop, typeof(AlienCopBehaviour) },
		{ CreatureType.z_insect, typeof(InsectBehaviour) },
		{ CreatureType.z_egg, typeof(EggBehaviour) },
		{ CreatureType.z_preEgg, typeof(PreEggBehaviour) },
		{ CreatureType.z_chopper, typeof(ChopperBehaviour) },
		{ CreatureType.z_builderRun, typeof(BuilderRunBehaviour) },
		{ CreatureType.z_soldier, typeof(UndeadBehaviour) },
		{ CreatureType.z_prisoner, typeof(PrisonerBehaviour) },
		{ CreatureType.z_cephalopoda, typeof(CephalopodaBehaviour) },
		{ CreatureType.z_crank, typeof(CrankBehaviour) },
		{ CreatureType.b_crazy, typeof(ZombieBehaviour) }
	};

	private int moveSpeedVisual;

	/// <summary>
	/// Creates the resist table, zero melee and poison damage and the morale parameters, so callers
	/// can read them without null checks. Weapon, Cost, BuyCondition, PushInfo and Freeze stay null
	/// until set.
	/// </summary>
	public CreatureTemplate()
	{
		DamageResist = new DamageResist();
	   MeleeDamage = new Damage(DamageType.Melee, 0, 0);
	   MoraleV2 = new MoraleV2Params();
	   PoisonDamage = new Damage(DamageType.Poison, 0, 0);
	}

	/// <summary>
	/// Yields kinds lazily, range by range, from the member after each Begin up to but not
	/// including its End, so the markers, None, IceLord and Executor are never returned. With the
	/// present ranges that is 40 human people, 9 items, 63 zombies (201 to 263), 6 bandits, 2
	/// special and 3 uncollectible humans: 123 kinds in all.
	/// </summary>
	public static IEnumerable<CreatureType> AllUnitIds
	{
		get {
			for (CreatureType type = CreatureType.h_naked; type < CreatureType.HumanPeopleEnd; type++)
			{
				yield return type;
			}
			for (CreatureType type = CreatureType.item_barrel; type < CreatureType.HumanItemsEnd; type++)
			{
				yield return type;
			}
			for (CreatureType type = CreatureType.z_naked; type < CreatureType.ZombiesEnd; type++)
			{
				yield return type;
			}
			for (CreatureType type = CreatureType.b_naked; type < CreatureType.BanditsEnd; type++)
			{
				yield return type;
			}
			for (CreatureType type = CreatureType.h_bill; type < CreatureType.SpecialHumansEnd; type++)
			{
				yield return type;
			}
			for (CreatureType type = CreatureType.h_glenn2; type < CreatureType.UnCollectibleHumansEnd; type++)
			{
				yield return type;
			}
		}
	}

   public CreatureType UnitId { get; set; }

   public CostInfo Cost { get; set; }

   public TimeSpan Cooldown { get; set; }

   public int PresentationOrderId { get; set; }

   public UnitBuyCondition BuyCondition { get; set; }

	public int PlayerRank { get; set; }

	/// <summary>
	/// A template with no weapon is melee; TryGetBehaviourType uses the same null test to choose
	/// between HumanBehaviour and HumanRangeBehaviour.
	/// </summary>
	public bool IsMeleeUnit
	{
		get {
			return Weapon == null;
		}
	}

	public CreatureUpgradeCategory UpgradeCategory { get; set; }

	public int MaxHP { get; set; }

	public int MaxShield { get; set; }

	public DamageResist DamageResist { get; set; }

	public Damage MeleeDamage { get; set; }

	public Damage PoisonDamage { get; set; }

	public Weapon Weapon { get; set; }

	public float SpawnShift { get; set; }

	public int SpecialActionProbability { get; set; }

	/// <summary>
	/// Zero is accepted. A negative value throws, naming the value and whatever UnitId is set at
	/// that moment.
	/// </summary>
	public int MoveSpeedVisual
	{
		get {
			return moveSpeedVisual;
		}
		set {
			if (value < 0)
			{
				throw new UnityException(string.Format("Speed is negative {0} {1}", value, UnitId));
			}
			moveSpeedVisual = value;
		}
	}

	public float AoeRadius { get; set; }

	public float AoeHalfRadiusZ { get; set; }

	public int Agility { get; set; }

	public int Aggression { get; set; }

   public int IdleCount { get; set; }

	public MoraleV2Params MoraleV2 { get; set; }

	public int Noise { get; set; }

	/// <summary>
	/// Derived from melee crit chance and agility, averaged and rounded half up by adding 0.5
	/// before the integer cast. Example: CritChance 0.5 and Agility 4 give (5 + 4) * 0.5 + 0.5 = 5.
	/// </summary>
	public int Fortune
	{
		get {
			return (int)((MeleeDamage.CritChance * 10 + Agility) * 0.5f + 0.5f);
		}
	}

	public PushInfo PushInfo { get; set; }

	public Dictionary<DamageType, int> Freeze { get; set; }

	/// <summary>
	/// Matching is case-sensitive. Enum.Parse also accepts a numeric string, so "201" parses to
	/// z_naked. An unknown name, or a null string (whose exception is an ArgumentException), sets
	/// None and returns false, with a logged warning unless warnIfFailed is false.
	/// </summary>
	public static bool ParseUnit(string s, out CreatureType unit, bool warnIfFailed = true)
	{
		try {
			unit = (CreatureType)Enum.Parse(typeof(CreatureType), s, false);
		}
		catch (ArgumentException ae) {
			unit = CreatureType.None;
			if (warnIfFailed) {
				Debug.LogWarning(s + " " + ae.Message + ae.StackTrace);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Silent overload: a failure gives None, which the caller cannot tell apart from a successful
	/// parse of "None" or "HumanPeopleBegin".
	/// </summary>
	public static CreatureType ParseUnit(string s)
	{
		CreatureType unit;
		CreatureTemplate.ParseUnit(s, out unit, false);
		return unit;
	}

	/// <summary>
	/// Tries three things in order. First the Behaviours table, then any zombie kind
	/// (ZombieBehaviour), then human people and bandits, which need their loaded template to choose
	/// melee or ranged behaviour. A human or bandit with no template, and any kind none of these
	/// checks accept, give null and false.
	/// </summary>
	public static bool TryGetBehaviourType(out Type behaviour, CreatureType enumType)
	{
		if (Behaviours.TryGetValue(enumType, out behaviour)) {
			return true;
		}
		if (UnitsManager.IsZombie(enumType)) {
			behaviour = typeof(ZombieBehaviour);
			return true;
		}
		if (UnitsManager.IsHumanPerson(enumType) || UnitsManager.IsBandit(enumType)) {
			CreatureTemplate ct = UnitsManager.Instance.GetCreature(enumType);
			if (ct == null) {
				behaviour = null;
				return false;
			}
			bool isRangeUnit = ct.Weapon != null;
			behaviour = !isRangeUnit ? typeof(HumanBehaviour) : typeof(HumanRangeBehaviour);
			return true;
		}
		behaviour = null;
		return false;
	}

	/// <summary>
	/// The X offset is added to the current position, while Y and Z are replaced (Y by the negated
	/// foot offset). Calling this twice shifts X twice but leaves Y and Z the same.
	/// </summary>
	public static void ApplyAnimOffsetY(CreatureType creatureType, Transform spriteTransform)
	{
		Vector3 localPosition = spriteTransform.localPosition;
		float offsetX;
		float offsetY;
		float offsetZ;
		CreaturesOffsets.GetFootOffsetY(creatureType, out offsetX, out offsetY, out offsetZ);
		localPosition.x += offsetX;
		localPosition.y = -offsetY;
		localPosition.z = offsetZ;
		spriteTransform.localPosition = localPosition;
	}

	/// <summary>
	/// Returns the stat an upgrade type acts on. Ranged gives 0 for a melee unit, and any type not
	/// listed throws.
	/// </summary>
	public int GetUpgradeableValue(UnitUpgradeManager.UpgradeType upgradeType)
	{
		switch (upgradeType)
		{
			case UnitUpgradeManager.UpgradeType.Health:
				return MaxHP;
			case UnitUpgradeManager.UpgradeType.Melee:
				return MeleeDamage.Value;
			case UnitUpgradeManager.UpgradeType.Ranged:
				return Weapon == null ? 0 : Weapon.Damage.Value;
			case UnitUpgradeManager.UpgradeType.Speed:
				return MoveSpeedVisual;
			case UnitUpgradeManager.UpgradeType.Fortune:
				return Fortune;
			default:
				throw new UnityException(upgradeType.ToString());
		}
	}

   public class MoraleV2Params
	{
		public int InitialMoral { get; set; }

		public int BDMoral { get; set; }

		public int MoralDistanceForward { get; set; }

		public int MoralDistanceBack { get; set; }

		public float AggressionPenalty { get; set; }

		public float AgilityPenalty { get; set; }
	}

   public class UnitBuyCondition
   {
      private InGameCurrencies currency;

      private int amount;

      public UnitBuyCondition(InGameCurrencies currency, int amount)
      {
         this.currency = currency;
         this.amount = amount;
      }

      public int Amount
      {
         get
         {
            return this.amount;
         }
      }

      public InGameCurrencies Currency
      {
         get
         {
            return this.currency;
         }
      }

      /// <summary>
      /// Checks currencies in the order MoneyManager.AllCurrencies gives them and uses the first
      /// key "unlock" plus the currency name that dict contains; later matching keys are ignored.
      /// Convert.ToInt32 accepts a convertible number or a numeric string and throws on other
      /// values. No matching key gives null.
      /// </summary>
      public static CreatureTemplate.UnitBuyCondition Parse(IDictionary<string, object> dict)
      {
         foreach (InGameCurrencies currency in MoneyManager.AllCurrencies)
         {
            object value;
            if (dict.TryGetValue("unlock" + currency, out value))
            {
               return new CreatureTemplate.UnitBuyCondition(currency, Convert.ToInt32(value));
            }
         }
         return null;
      }
   }

	/// <summary>
	/// Price of a unit in exactly one resource. The two-amount constructor throws unless exactly
	/// one amount is non-zero, so (5, 0) is accepted while (0, 0) and (5, 3) throw. The resource
	/// constructor does no check: with amount 0, or a resource it does not list, both amounts stay
	/// 0.
	/// </summary>
	public class CostInfo
	{
		public CostInfo(int waterCost, int rageCost)
		{
			if ((waterCost != 0) == (rageCost != 0))
			{
				throw new InvalidOperationException();	
			}
			Water = waterCost;
			Rage = rageCost;
		}

		public CostInfo(WaterManager.Resource resource, int amount)
		{
			switch (resource)
			{
				case WaterManager.Resource.Water:
					Water = amount;
					break;
				case WaterManager.Resource.Rage:
					Rage = amount;
					break;
			}
		}

		public int Water { get; private set; }

		public int Rage { get; private set; }

		/// <summary>
		/// With Water 0 the cost counts as Rage, so a cost that is 0 in both reports Rage and
		/// amount 0.
		/// </summary>
		public int Amount
		{
			get {
				return Water == 0 ? Rage : Water;
			}
		}

		public WaterManager.Resource Resource
		{
			get {
				return Water == 0 ? WaterManager.Resource.Rage : WaterManager.Resource.Water;
			}
		}
	}

}
