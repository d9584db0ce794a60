/*
 * Gives left-team units a chance to drop coins when they run away from the battlefield. Each left
 * unit added during the battle gets a handler on its RanAwayFromBattleField event. The handler
 * unsubscribes itself, so each unit rolls once. At battle end, the controller detaches from the
 * register and from every remaining left unit.
 */
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class WallMartCoinsDropController
    {
        private GameController gameController;

        /// <summary>
        /// Percent chance from 0 to 100 that a runaway drops coins.
        /// </summary>
        private int dropChance;
        private int coinsCount;

        public WallMartCoinsDropController(GameController gameController, int dropChance, int coinsCount)
        {
            this.gameController = gameController;
            this.dropChance = dropChance;
            this.coinsCount = coinsCount;

            gameController.UnitRegister.LeftUnitAdded += OnLeftUnitAdded;
            gameController.BattleEnded += OnBattleEnded;
        }

        private void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            gameController.UnitRegister.LeftUnitAdded -= OnLeftUnitAdded;

            foreach (ICommonBehaviour unit in gameController.UnitRegister.LeftUnits)
            {
                CommonUnitBehaviour common = unit as CommonUnitBehaviour;

                if (common == null)
                    continue;

                common.RanAwayFromBattleField -= OnUnitRanAwayFromBattleField;
            }
        }

        private void OnLeftUnitAdded(ICommonBehaviour beh)
        {
            CommonUnitBehaviour common = beh as CommonUnitBehaviour;

            if (common == null)
                return;

            common.RanAwayFromBattleField += OnUnitRanAwayFromBattleField;
        }

        private void OnUnitRanAwayFromBattleField(CommonUnitBehaviour beh)
        {
            beh.RanAwayFromBattleField -= OnUnitRanAwayFromBattleField;

            // Range(0, 100) gives 0 to 99. A dropChance of 30 drops on rolls 0 to 29, a 30%
            // chance. A dropChance of 0 never drops and 100 always does.
            if (Random.Range(0, 100) >= dropChance)
                return;

            FxLoot loot = global::UnityEngine.Object.Instantiate(gameController.BattleEffects.FxLoot);
            loot.Init(BattleLoot.InBattleItemType.Coins, coinsCount);

            int targetX = Random.Range(-200, -100);
            // The x is 101 to 200 units left of the barricade. The y and z are taken from the
            // runaway unit.
            loot.transform.position = new Vector3(GameController.BarricadePosition.x + targetX, beh.XYZ.y, beh.XYZ.z);
        }
    }

}
