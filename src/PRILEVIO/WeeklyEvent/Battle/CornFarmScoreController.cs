/*
 * Counts corn-farm kills in the current battle and may award a loot box when the battle ends.
 * Kills reach it through events.UnitKilled. Each counted kill raises the score and reports the new
 * total through ValueChanged. At battle end both subscriptions are removed and the total is
 * compared with the box threshold.
 */
using PRILEVIO.WeeklyEvent.ConfigReaders;
using System;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class CornFarmScoreController : IEventCounter
    {
        public event Action<int> ValueChanged;

        public int Value { get { return currentScore; } }

        private int currentScore;
        private int beforeBattleScore;
        private int scoreForLootBox;

        private GameController gameController;
        private Events events;


        public CornFarmScoreController(GameController gameController, Events events, int beforeBattleScore, int scoreForLootBox)
        {
            this.events = events;
            this.gameController = gameController;
            this.beforeBattleScore = beforeBattleScore;
            this.scoreForLootBox = scoreForLootBox;

            events.UnitKilled += OnUnitKilled;
            gameController.BattleEnded += OnBattleEnded;
        }

        private void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            events.UnitKilled -= OnUnitKilled;

            int afterBattleScore = beforeBattleScore + currentScore;

            // The box is given only when this battle crosses the threshold. Before 90, threshold
            // 100 and 15 kills gives 105, which awards one Shop_Box1. A before score of 100 awards
            // nothing.
            if(beforeBattleScore < scoreForLootBox && afterBattleScore >= scoreForLootBox)
            {
                QuestReward reward = new QuestReward();
                reward.Packs.Add(Shop.Box.Shop_Box1, 1);
                reward.Give(false, true, DropManager.RandomSeed.Common);
            }

        }

        private void OnUnitKilled(CommonUnitBehaviour unit)
        {
            // Kills of human persons or items and of zombies do not score.
            if (UnitsManager.IsHumanPersonOrItem(unit.CreatureType))
                return;

            if (UnitsManager.IsZombie(unit.CreatureType))
                return;

            // Pre-increment, so listeners receive the new total.
            ValueChanged(++currentScore);
        }
    }

}
