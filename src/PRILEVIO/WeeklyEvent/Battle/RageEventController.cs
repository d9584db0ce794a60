/*
 * Drives the rage event's human waves and reports each human that reaches the bus door. The
 * constructor sets the given spawner to the Left team and starts the configured human waves. It
 * then watches new left units for RageEventHumanBehaviour instances. When a battle ends, spawning
 * stops.
 */
using System;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class RageEventController
    {
        /// <summary>
        /// Starts with an empty handler, so it can be raised with no subscribers.
        /// </summary>
        public event Action UnitAchievesBusDoor = () => { };

        public ZombieSpawner HumanSpawner { get; private set; }

        public RageEventController(ZombieSpawner spawner)
        {
            GameController.Instance.UnitRegister.LeftUnitAdded += UnitRegister_LeftUnitAdded;
            GameController.Instance.BattleEnded += Instance_BattleEnded;

            HumanSpawner = spawner;
            HumanSpawner.InitZombieSpawner(UnitTeam.Left, null, false);
            HumanSpawner.BeginSpawn(null, null, WeeklyEventManager.Config.Rage.HumanWaves);
        }

        private void Instance_BattleEnded()
        {
            HumanSpawner.Stop();
            GameController.Instance.BattleEnded -= Instance_BattleEnded;
        }

        private void UnitRegister_LeftUnitAdded(ICommonBehaviour obj)
        {
            RageEventHumanBehaviour eventUnit = obj as RageEventHumanBehaviour;

            if (eventUnit == null)
            {
                return;
            }

            // Only rage-event humans are tracked. Other left units are ignored.
            eventUnit.HumanAchievesBusDoor += EventUnit_HumanAchievesBusDoor;
        }

        private void EventUnit_HumanAchievesBusDoor(RageEventHumanBehaviour eventUnit)
        {
            // The handler is unsubscribed first, so each human is reported at most once.
            eventUnit.HumanAchievesBusDoor -= EventUnit_HumanAchievesBusDoor;
            UnitAchievesBusDoor();
        }
    }

}
