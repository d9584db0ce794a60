using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public partial class VictoryLootPresenter
{
    /// <summary>
    /// Drops one loot box per item kind around the destroyed base, 0.3 s apart. The count of boxes
    /// to open is set before the first drop, so Finished waits for every box. The boxes only show
    /// the loot: VictoryMenu gives the mission reward.
    /// </summary>
    private IEnumerator CoSpawnItems(Vector3 centerSpawnPos, Dictionary<object, int> items)
    {
        this.itemsToOpen = items.Count;

        foreach (KeyValuePair<object, int> pair in items)
        {
            FxLootItem loot = Object.Instantiate(GameController.Instance.BattleEffects.FxLootItem);

            // Boxes land up to 100 units either side of the base, at a depth between 0 and 93.
            float x = centerSpawnPos.x + Random.Range(-100f, 100f);
            loot.transform.position = new Vector3(x, centerSpawnPos.y, Random.Range(0f, 93f));
            loot.Opened += this.OnLootOpened;
            loot.Init(pair.Key, pair.Value, 2f, false);

            yield return new WaitForSeconds(0.3f);
        }
    }
}
