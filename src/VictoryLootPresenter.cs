/*
 * Runs the loot step after a victory by reading the current mission's item reward from the battle
 * loot. If the reward is empty it raises Finished at once; otherwise it starts spawning the items
 * in a coroutine hosted by the game controller. OnLootOpened counts opened items down and raises
 * Finished when the count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public partial class VictoryLootPresenter
{
    public event Action Finished = () => { };

    private int itemsToOpen;

    public void PresentLoot(Vector3 centerSpawnPos)
    {
        // Reset first so a count left over from an earlier presentation cannot trigger Finished
        // early or late.
        this.itemsToOpen = 0;
        MissionsStorage.ActualMissionReward itemsReward = GameController.Instance.BattleLoot.ActualMissionItemsReward;

        // Keys are widened to object so the coroutine gets a plain key-to-count map.
        Dictionary<object, int> itemsAfterBattle = itemsReward.ItemsDictionary.ToDictionary(x => (object)x.Key, x => x.Value);

        if (itemsAfterBattle.Count == 0)
        {
            this.Finished();
            return;
        }

        GameController.Instance.StartCoroutine(this.CoSpawnItems(centerSpawnPos, itemsAfterBattle));
    }

    private void OnLootOpened()
    {
        this.itemsToOpen--;
        if (this.itemsToOpen == 0)
        {
            this.Finished();
        }
    }
}
