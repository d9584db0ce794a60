/*
 * Drops Xmas boxes from dying right-team Xmas zombies and reports when they are picked up. Right
 * units added during the battle get a death handler. A death can drop one box near the unit,
 * within a chance and a per-battle cap. A claimed box raises BoxClaimed, which XmasScoreController
 * counts. At battle end the handlers are removed from the register and all remaining right units.
 */
using System;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class XmasBoxesDropController
    {
        /// <summary>
        /// Starts with an empty handler, so OnLootClaimed does not fail when nothing listens.
        /// </summary>
        public event Action BoxClaimed = () => { };

        private GameController gameController;

        private int dropChance;
        private int maxBoxesPerBattle;
        /// <summary>
        /// Boxes dropped in this battle so far, compared against maxBoxesPerBattle.
        /// </summary>
        private int droppedBoxes;

        public XmasBoxesDropController(GameController gameController, int dropChance, int maxBoxesPerBattle)
        {
            this.gameController = gameController;
            this.dropChance = dropChance;
            this.maxBoxesPerBattle = maxBoxesPerBattle;

            gameController.UnitRegister.RightUnitAdded += OnRightUnitAdded;
            gameController.BattleEnded += OnBattleEnded;
        }

        private void OnBattleEnded()
        {
            gameController.BattleEnded -= OnBattleEnded;
            gameController.UnitRegister.RightUnitAdded -= OnRightUnitAdded;

            foreach (ICommonBehaviour unit in gameController.UnitRegister.RightUnits)
            {
                CommonUnitBehaviour common = unit as CommonUnitBehaviour;

                if (common == null)
                    continue;

                common.Died -= OnRightTeamUnitDied;
            }
        }

        private void OnRightUnitAdded(ICommonBehaviour beh)
        {
            CommonUnitBehaviour common = beh as CommonUnitBehaviour;

            if (common == null)
                return;

            common.Died += OnRightTeamUnitDied;
        }

        private void OnRightTeamUnitDied(ICommonBehaviour beh, bool disintegrated)
        {
            CommonUnitBehaviour common = beh as CommonUnitBehaviour;

            if (common == null)
                return;

            if (!WeeklyEventManager.Instance.IsXmasZombie(common.CreatureType))
                return;

            // The cap is checked before the roll, so once the cap is reached no more rolls are
            // made.
            if (droppedBoxes >= maxBoxesPerBattle)
                return;

            // Range(0, 100) gives 0 to 99, so dropChance works as a percentage.
            if (global::UnityEngine.Random.Range(0, 100) >= dropChance)
                return;
            
            // The counter rises before the box is spawned, so each drop counts against the cap.
            ++droppedBoxes;
            FxLoot loot = global::UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLoot);
            loot.Init(BattleLoot.InBattleItemType.XmasBox, 1);
            // The int Range excludes 8, so the box lands up to 8 units left or behind the unit and
            // up to 7 right or ahead.
            loot.transform.position = common.XYZ + new Vector3(global::UnityEngine.Random.Range(-8, 8), 0f, global::UnityEngine.Random.Range(-8, 8));

            loot.Claimed += OnLootClaimed;
        }

        private void OnLootClaimed()
        {
            BoxClaimed();
        }
    }
}
