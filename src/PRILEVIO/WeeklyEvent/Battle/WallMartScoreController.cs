/*
 * Keeps the WallMart event score for one battle from events.UnitKilled: one point per kill,
 * reported through ValueChanged. At battle end it unsubscribes and compares the before and after
 * totals with scoreForLootBox. One Shop_Box1 is given only when this battle crosses that
 * threshold.
 */
using PRILEVIO.WeeklyEvent.ConfigReaders;
using System;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class WallMartScoreController : IEventCounter
    {
        public event Action<int> ValueChanged;

        public int Value { get { return currentScore; } }

        private int currentScore;
        private int beforeBattleScore;
        private int scoreForLootBox;

        private GameController gameController;
        private Events events;


        public WallMartScoreController(GameController gameController, Events events, int beforeBattleScore, int scoreForLootBox)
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

            if (beforeBattleScore < scoreForLootBox && afterBattleScore >= scoreForLootBox)
            {
                QuestReward reward = new QuestReward();
                reward.Packs.Add(Shop.Box.Shop_Box1, 1);
                reward.Give(false, true, DropManager.RandomSeed.Common);
            }

        }

        private void OnUnitKilled(CommonUnitBehaviour unit)
        {
            // Only human persons or items are excluded, so zombie kills count here.
            if (UnitsManager.IsHumanPersonOrItem(unit.CreatureType))
                return;

            ValueChanged(++currentScore);
        }
    }

}
