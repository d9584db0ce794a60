/*
 * Keeps the rage event score for one battle: one point for each human that reaches the bus door,
 * as reported by RageEventController.UnitAchievesBusDoor. When the battle ends, it unsubscribes
 * from both sources. One Shop_Box1 is given only if the score before the battle was under
 * scoreForLootBox and the new total reaches it.
 */
using System;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class RageScoreController : IEventCounter
    {
        public event Action<int> ValueChanged;

        public int Value { get { return currentScore; } }

        private int currentScore;
        private int beforeBattleScore;
        private int scoreForLootBox;

        private GameController gameController;
        private RageEventController eventController;

        public RageScoreController(GameController gameController, RageEventController eventController,
            int beforeBattleScore, int scoreForLoot)
        {
            this.gameController = gameController;
            this.eventController = eventController;
            this.beforeBattleScore = beforeBattleScore;
            this.scoreForLootBox = scoreForLoot;

            gameController.BattleEnded += OnBattleEnded;
            eventController.UnitAchievesBusDoor += OnUnitAchievedBusDoor;
        }

        private void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            eventController.UnitAchievesBusDoor -= OnUnitAchievedBusDoor;

            int afterBattleScore = beforeBattleScore + currentScore;

            // Example: before 8, threshold 10 and 2 arrivals gives 10, which awards the box. A
            // before score of 10 or more never awards it.
            if (beforeBattleScore < scoreForLootBox && afterBattleScore >= scoreForLootBox)
            {
                QuestReward reward = new QuestReward();
                reward.Packs.Add(Shop.Box.Shop_Box1, 1);
                reward.Give(false, true, DropManager.RandomSeed.Common);
            }

        }

        private void OnUnitAchievedBusDoor()
        {
            // Reports the total after the increment.
            ValueChanged(++currentScore);
        }
    }

}
