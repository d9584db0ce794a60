/*
 * Gives each unit a random bonus and small stat jitter at creation, and pays out rage when it
 * dies. Create picks Elite for humans or Rage for evil units, sets DeathRage and runs Apply. Apply
 * changes the creature's stats in place and keeps a closure that undoes them, so
 * ChangeCurrentBonus can swap bonuses without stacking. UpdateVisualBonusEffect and
 * GiveRageOnDeath read the chosen bonus later.
 */
using System;
using UnityEngine;

public class UnitRandomizer
{
  public enum Bonus
  {
    None = 0,
    Elite = 1,        
    Rage = 2,
  }

  public UnitRandomizer()
  {
  }

  public Bonus CurrentBonus { get; private set; } = UnitRandomizer.Bonus.None;
  
  private CommonUnitBehaviour Unit { get; set; }
  private CreatureInstance Creature => Unit.Creature;
  
  // resources to be earned after this unit death
  public int DeathRage { get; private set; }

  /// <summary>
  /// Reverses the last Apply's changes to agility, aggression, crit chance and damage; it is null
  /// before the first Apply.
  /// </summary>
  private Action undoApply;

  /// <summary>
  /// Apply modifies the creature's stats in place, first undoing the adjustment made by any earlier
  /// call.
  /// </summary>
  private void Apply()
  {
    undoApply?.Invoke();
    undoApply = null;

    // Any bonus, Rage included, takes the fixed elite modifiers instead of the random ones.
    var isElite = CurrentBonus != Bonus.None;

    var agilityBefore = Creature.Agility;
    var aggressionBefore = Creature.Aggression;
    var critChanceBefore = Creature.MeleeDamage.CritChance;
    var damageBefore = Creature.MeleeDamage.Value;

    Creature.Speed.SetRandomSpeedDelta(
      GetRandomizedMoveSpeedDelta(
        Creature.Speed.DefaultSpeed,
        isElite)
      );

    Creature.Agility = Mathf.Clamp(Creature.Agility + GetRandomAgilityModifier(isElite), 1, 100);
    Creature.Aggression = Mathf.Clamp(Creature.Aggression + GetRandomAggressionModifier(isElite), 1, 100);

    float randomCritModifier = 0;

    // A unit with no crit chance keeps it at zero.
    if (Creature.MeleeDamage.CritChance > 0)
    {
      randomCritModifier = GetRandomCritChanceModifier(Unit.CreatureType);
    }
    Creature.MeleeDamage.CritChance = Mathf.Clamp(Creature.MeleeDamage.CritChance + randomCritModifier, 0, 1);

    switch (CurrentBonus)
    {
      case UnitRandomizer.Bonus.None:
        break;
      // The tutorial is notified each time Apply runs with Elite.
      case UnitRandomizer.Bonus.Elite:
        GameController.Instance.TutorialManager.OnEliteHumanUnitSpawned();
        break;
      case UnitRandomizer.Bonus.Rage:
        // Rage raises melee damage by 20% and rounds it: 13 becomes 15.6, stored as 16.
        Creature.MeleeDamage.Value = Mathf.RoundToInt(Creature.MeleeDamage.Value * (1f + 20f/100f));
        break;

      default:
        throw new Exception("Can't apply unit bonus for: " + CurrentBonus);
    }

    // Deltas are taken after clamping, so undo restores exactly. Example: agility 98 plus 5 clamps
    // to 100, so 2 is recorded and later subtracted.
    var agilityDelta = Creature.Agility - agilityBefore;
    var aggressionDelta = Creature.Aggression - aggressionBefore;
    var critChanceDelta = Creature.MeleeDamage.CritChance - critChanceBefore;
    var damageDelta = Creature.MeleeDamage.Value - damageBefore;
    undoApply = () =>
    {
      Creature.Agility -= agilityDelta;
      Creature.Aggression -= aggressionDelta;
      Creature.MeleeDamage.CritChance -= critChanceDelta;
      Creature.MeleeDamage.Value -= damageDelta;
    };
  }

  public void UpdateVisualBonusEffect()
  {
    // Both effects are cleared first so only one shows after a change, and a dead unit shows none.
    if (Unit == null || Unit.BattleUnit == null)
    {
      return;
    }

    Unit.BattleUnit.SetBonusRageEffects(false);
    Unit.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Elite);
    var currentBonus = CurrentBonus;
    if (Unit.IsDead)
    {
      currentBonus = Bonus.None;
    }
    switch (currentBonus)
    {
      case UnitRandomizer.Bonus.None:
        break;      
      case UnitRandomizer.Bonus.Elite:
        Unit.BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Elite);
        break;      
      case UnitRandomizer.Bonus.Rage:        
        Unit.BattleUnit.SetBonusRageEffects(true);
        break;

      default:
        throw new Exception("Can't apply unit bonus for: " + CurrentBonus);
    }
  }

  /// <summary>
  /// Apply re-rolls every random modifier, so a change also changes the jitter; DeathRage is not
  /// recalculated.
  /// </summary>
  public void ChangeCurrentBonus(Bonus bonus)
  {
    if (CurrentBonus == bonus)
    {
      return;
    }
    CurrentBonus = bonus;
    Apply();
  }

  /// <summary>
  /// Rage goes to the left team only outside PvP, while the X-ray special is inactive, and when the
  /// killing blow came from neither the right team nor neutral. The floating text appears only for
  /// Rage-bonus units.
  /// </summary>
  public void GiveRageOnDeath()
  {
    if (GameController.Settings.Mode == GameController.Mode.PvP)
    {
      return;
    }

    if (XRayManager.Instance.IsSpecialActive)
    {
      return;
    }

    if (DeathRage == 0)
    {
      return;
    }

    if (Unit.FatalDamageDealerTeam == UnitTeam.Right || Unit.FatalDamageDealerTeam == UnitTeam.Neutral)
    {
      return;
    }

    GameController.Instance.LeftTeam.WaterManager.AddResource(WaterManager.Resource.Rage, DeathRage);
    AnimateDeathRage(DeathRage);
  }

  private void AnimateDeathRage(int rageCount)
  {
    if (CurrentBonus != Bonus.Rage)
    { 
      return;
    }

    var animatedText = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxEarnedResourceText);
    animatedText.transform.position = Unit.XYZ + 
      Vector3.back * 10 + 
      Vector3.up * (Unit.XYZ.z * 0.5f + 30); // move some distance to side player, so it not covers the UnitBars
    animatedText.ResourceCount = rageCount;
    animatedText.ResourceType = BattleLoot.InBattleItemType.Rage;      
  }

  /// <summary>
  /// Elite gets a fixed +5. Otherwise the int Range excludes its upper bound, giving -5 to 4.
  /// </summary>
  public static int GetRandomAgilityModifier(bool isElite = false)
  {
    if (isElite)
    {
      return 5;
    }

    if (BattleParams.Instance.RandomAgility)
    {
      return UnityEngine.Random.Range(-5, 5);    
    }
    else
    {
      return 0;
    }
  }

  /// <summary>
  /// Same rules as agility: +5 for elite, else -5 to 4 when enabled.
  /// </summary>
  public static int GetRandomAggressionModifier(bool isElite = false)
  {
    if (isElite)
    {
      return 5;
    }

    if (BattleParams.Instance.RandomAggression)
    {
      return UnityEngine.Random.Range(-5, 5);
    }
    else
    {
      return 0;
    }
  }

  /// <summary>
  /// Elite adds 20% of speed, and random mode adds between -10% and +10%. Example: speed 10 gives 2
  /// for elite.
  /// </summary>
  public static float GetRandomizedMoveSpeedDelta(float speed, bool isElite)
  {
    if (isElite)
    {
      return 0.2f * speed;
    }
    else if (BattleParams.Instance.RandomMoveSpeed)
    {
      return UnityEngine.Random.Range(-0.1f, 0.1f) * speed;
    }
    else
    {
      return 0f;
    }
  }

  public static float GetRandomizedMoveSpeed(float speed, bool isElite = false)
  {
    return GetRandomizedMoveSpeedDelta(speed, isElite) + speed;
  }

  /// <summary>
  /// Only human persons get jitter, up to ±0.1, added to a chance that Apply clamps to 0..1.
  /// </summary>
  protected static float GetRandomCritChanceModifier(CreatureTemplate.CreatureType creature)
  {
    if (BattleParams.Instance.RandomCritChance && UnitsManager.IsHumanPerson(creature))
    {
      return UnityEngine.Random.Range(-0.1f, 0.1f);
    }
    else
    {
      return 0;
    }
  }

  /// <summary>
  /// Types that are neither human nor evil keep None with no death rage. Apply runs for every type,
  /// so units with no bonus still get the random jitter.
  /// </summary>
  static public UnitRandomizer Create(CommonUnitBehaviour unit)
  {
    if (unit == null)
    {
      throw new Exception("Failed to create UnitRandomizeController for unit == null");
    }

    UnitRandomizer randomizer = new UnitRandomizer();
    randomizer.Unit = unit;

    int rage = 0;

    if (UnitsManager.IsHumanPersonOrUnCollectibleHuman(unit.CreatureType))
    {
      // Range(0, 100) yields 0 to 99, so a chance of 25 succeeds on 25 of 100 values. Elite also
      // needs the barrel tutorial passed and no tutorial step active.
      var canBeElite = TutorialStorage.Instance.IsTutorialPassed("TutorialBarrel")
                       && !(TutorialManager.ActivatedTutorialStepOnAwake is TutorialBarrel)
                       && !TutorialManager.IsTutorialStepInProgress
                       && UnityEngine.Random.Range(0, 100) < BattleParams.Instance.EliteHumanChance;
      
      if (canBeElite && GameController.Settings.Mode != GameController.Mode.PvP)
      {
        randomizer.CurrentBonus = UnitRandomizer.Bonus.Elite;
      }
      else
      {
        randomizer.CurrentBonus = UnitRandomizer.Bonus.None;
      }
    }
    else if (UnitsManager.IsEvilUnit(unit.CreatureType))
    {
      var canBeRage = UnitsManager.Instance.WasAnyBattleUnitRageable
                      && UnityEngine.Random.Range(0, 100) < BattleParams.Instance.BonusZombieRageChance
                      && !(unit is TutorialZombieBehaviour);

      if(canBeRage)
      {
        randomizer.CurrentBonus = Bonus.Rage;
      }
      else
      {
        randomizer.CurrentBonus = UnitRandomizer.Bonus.None;
      }

      // Death rage is the template's rage cost, plus BonusZombieRage for Rage units.
      rage = unit.Creature.Template.Cost.Rage;
      if (randomizer.CurrentBonus == UnitRandomizer.Bonus.Rage)
      {
        rage += BattleParams.Instance.BonusZombieRage;
      }
    }

    randomizer.DeathRage = rage;

    randomizer.Apply();

    return randomizer;
  }
}
