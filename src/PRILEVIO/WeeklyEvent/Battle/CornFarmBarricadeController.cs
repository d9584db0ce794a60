/*
 * Runs the corn-farm barricade sequence for one battle. The constructor builds the first barricade
 * through the injected factory, creates the bill and shows the current level's stats on it. Each
 * time a barricade is destroyed, OnBaseDestroyed may drop rewards and records progress in
 * weeklyEventManager. It then raises currentBarricadeLevel and builds the next barricade, with
 * stronger data where the config has it. At battle end the current barricade becomes immortal.
 */
using PRILEVIO.WeeklyEvent.ConfigReaders;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class CornFarmBarricadeController
    {
        private CornFarmReader cornFarmReader;
        private GameController gameController;
        private WeeklyEventManager weeklyEventManager;

        /// <summary>
        /// Levels at or below this number were cleared before, so they give no loot.
        /// </summary>
        private int maxBarricadeLevelPassed;
        /// <summary>
        /// 1-based level of the barricade now standing. It only ever increases.
        /// </summary>
        private int currentBarricadeLevel = 1;

        private BarricadeBehaviour barricade;
        private EventBillBehaviour billBehaviour;
        /// <summary>
        /// Placeholder until the constructor stores the real factory.
        /// </summary>
        private Func<UnitTeam, bool, Action, Action<BarricadeBehaviour>, BarricadeBehaviour> createBarricadeMethod = (UnitTeam arg1, bool arg2, Action arg3, Action<BarricadeBehaviour> arg4) => { return null; };

        public CornFarmBarricadeController(int maxBarricadeLevelPassed,
            Func<EventBillBehaviour> createEventBanditBillMethod,
            Func<UnitTeam, bool, Action, Action<BarricadeBehaviour>, BarricadeBehaviour> createBarricadeMethod,
            CornFarmReader cornFarmReader,
            GameController gameController, WeeklyEventManager weeklyEventManager)
        {
            this.maxBarricadeLevelPassed = maxBarricadeLevelPassed;
            this.gameController = gameController;
            this.cornFarmReader = cornFarmReader;
            this.weeklyEventManager = weeklyEventManager;
            this.createBarricadeMethod = createBarricadeMethod;

            // Subscribes before any barricade exists. OnBattleEnded unsubscribes itself, so it
            // runs once.
            gameController.BattleEnded += OnBattleEnded;

            RecreateBarricade();
            billBehaviour = createEventBanditBillMethod();
            billBehaviour.UpdateStats(GetCurrentLevelData());
        }

        private void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;

            barricade.IsImmortal = true;
        }

        private void RecreateBarricade()
        {
            CornFarmReader.BarricadeLevelData levelData = GetCurrentLevelData();

            // The barricade is created on the Right team. Its destruction and the end of its
            // explosions call back into this controller.
            barricade = createBarricadeMethod(UnitTeam.Right, false, OnBaseDestroyed, OnBaseExplosionsFinished);
            barricade.ZombieSpawner.BeginSpawn(null, null, levelData.Wave);
            barricade.InitCornFarmBarricade(currentBarricadeLevel, levelData.BarricadeHP);
        }

        private void OnBaseExplosionsFinished(BarricadeBehaviour sender)
        {
            // Runs on gameController, because this class is not a MonoBehaviour and cannot start
            // coroutines itself.
            gameController.StartCoroutine(CoWaitExplosionsAnimationsFinished(sender));
        }

        /// <summary>
        /// Waits one second of fixed time. It then destroys the particles and the given barricade.
        /// It uses the parameter, not the field, because the field may already hold the replacement
        /// built in OnBaseDestroyed.
        /// </summary>
        private IEnumerator CoWaitExplosionsAnimationsFinished(BarricadeBehaviour barricade)
        {
            float startTime = Time.fixedTime;
            while (Time.fixedTime - startTime < 1f) { yield return null; }

            global::UnityEngine.Object.Destroy(barricade.ParticleContainer);
            global::UnityEngine.Object.Destroy(barricade.gameObject);

        }

        private void OnBaseDestroyed()
        {
            barricade.BarricadeLevel.gameObject.SetActive(false);

            CornFarmReader.BarricadeLevelData levelData = GetCurrentLevelData();

            // Loot drops only the first time a level is cleared. With maxBarricadeLevelPassed 3,
            // destroying level 4 drops loot, but level 3 does not.
            if(currentBarricadeLevel > maxBarricadeLevelPassed)
            {
                QuestReward reward = QuestReward.Parse(levelData.Reward);
                reward.Resolve(DropManager.RandomSeed.Common);


                foreach (KeyValuePair<CollectableItem, int> pair in reward.Items)
                {
                    FxLootItem loot = global::UnityEngine.Object.Instantiate(gameController.BattleEffects.FxLootItem);

                    // The int Range excludes its upper bound, so each item lands 101 to 200 units
                    // left of the barricade x, at a z between 0 and 93.
                    int targetX = global::UnityEngine.Random.Range(-200, -100);
                    float targetZ = global::UnityEngine.Random.Range(0f, 93f);
                    loot.transform.position = new Vector3(GameController.BarricadePosition.x + targetX, 0f, targetZ);
                    loot.Init(pair.Key, pair.Value, 1.5f, true);
                }
            }

                          
            // Keeps the highest level ever cleared, so replaying lower levels never lowers it.
            weeklyEventManager.BarricadeLevelsPassed = Math.Max(currentBarricadeLevel, weeklyEventManager.BarricadeLevelsPassed);
            ++currentBarricadeLevel;

            RecreateBarricade();
            // The level data is read again after the increment, so the bill shows the stats of the
            // new barricade.
            billBehaviour.UpdateStats(GetCurrentLevelData());
        }

        private CornFarmReader.BarricadeLevelData GetCurrentLevelData()
        {
            // Levels below 1 read entry 1. Levels above the entry count read the entry at Count:
            // with 5 entries, level 7 reads entry 5.
            int validLevelIndex = Mathf.Clamp(currentBarricadeLevel, 1, cornFarmReader.BarricadeLevels.Count);
            return cornFarmReader.BarricadeLevels[validLevelIndex];
        }
    }

}
