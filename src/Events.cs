/*
 * A single shared event hub: the one instance, reached through Instance, exposes game events and a
 * method that raises each of them, so the code that raises an event and the code that listens to
 * it never refer to each other. Every event starts out holding an empty delegate, so raising an
 * event with no subscribers does nothing instead of throwing. Each raise method calls the handlers
 * synchronously, on the caller's thread.
 */
using System;

public class Events
{
    static Events instance = new Events();
    public static Events Instance { get { return instance; } }

    /// <summary>
    /// The constructor is private, so the static field holds the only instance there is.
    /// </summary>
    private Events()
    {
    }


    /// <summary>
    /// Raised through RaiseUnitReceivedFatalDamage. It is separate from UnitKilled, which has its
    /// own raise method, so subscribers can react at either moment.
    /// </summary>
    public event Action<CommonUnitBehaviour> UnitReceivedFatalDamage = delegate { };
    public event Action<CommonUnitBehaviour> UnitKilled = delegate { };


    public event Action ZombieKilledByBarrel = delegate { };

    public event Action<int> GeneratedWater = delegate { };

    public event Action<CreatureTemplate.CreatureType> UnitHired = delegate { };
    public event Action<CreatureTemplate.CreatureType> ActionHired = delegate { };

    public event Action<int> BattleStart = delegate { };

    public event Action<int> BattleNoise = delegate { };

    public void RaiseZombieKilledByBarrel()
    {
        ZombieKilledByBarrel();
    }

    public void RaiseUnitReceivedFatalDamage(CommonUnitBehaviour unit)
    {
        UnitReceivedFatalDamage(unit);
    }

    public void RaiseUnitKilled(CommonUnitBehaviour unit)
    {
        UnitKilled(unit);
    }

    public void RaiseGeneratedWater(int count)
    {
        GeneratedWater(count);
    }

    public void RaiseUnitHired(CreatureTemplate.CreatureType unitType)
    {
        UnitHired(unitType);
    }

    public void RaiseActionHired(CreatureTemplate.CreatureType actionType)
    {
        ActionHired(actionType);
    }

    public void RaiseBattleStart(int missionid)
    {
        BattleStart(missionid);
    }

    public void RaiseBattleNoise(int noiseAmount)
    {
        BattleNoise(noiseAmount);
    }


    public event Action TutorialUIActiveChanging = delegate { };

    public event Action TutorialUIActiveChanged = delegate { };

    public void RaiseTutorialUIActiveChanging()
    {
        TutorialUIActiveChanging();
    }


    public void RaiseTutorialUIActiveChanged()
    {
        TutorialUIActiveChanged();
    }

    public event Action<CommonBehaviour> AppearedOnBattlefield = delegate { };

    /// <summary>
    /// This method raises AppearedOnBattlefield even though its name differs from the event's.
    /// Search for this name when tracing who announces an arrival.
    /// </summary>
    public void EnteredInClickableZone(CommonBehaviour behaviour)
    {
        AppearedOnBattlefield(behaviour);
    }

    public event Action FinalWaveBegin = delegate { };

    public void RaiseFinalWaveBegin()
    {
        FinalWaveBegin();
    }
}
