using System;
using UnityEngine;

/// <summary>
/// In-battle drops of a PvP fight: opponent (right-team) units killed while the battle runs drop
/// items from the league's pool (PVPRewards.GetInBattleItems), with the campaign's chance of one
/// drop in four kills. An opponent drops items only in the first fight against them, so a
/// controller made with canDropItems false drops nothing. Dispose unsubscribes.
/// </summary>
public class PVPInBattleItemsController : IDisposable
{
    private const int DropChancePercent = 25;

    private readonly BattleLoot.InBattleItemsPool pool = new BattleLoot.InBattleItemsPool();
    private readonly bool canDropItems;

    public PVPInBattleItemsController(int league, bool canDropItems)
    {
        this.canDropItems = canDropItems;
        if (!canDropItems)
            return;

        pool.Init(PVPRewards.Instance.GetInBattleItems(league));
        Events.Instance.UnitKilled += OnUnitKilled;
    }

    private void OnUnitKilled(CommonUnitBehaviour unit)
    {
        if (unit.Team != UnitTeam.Right || GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
            return;

        // 0..99 against the percent: 0..24 pass.
        if (UnityEngine.Random.Range(0, 100) >= DropChancePercent)
            return;

        BattleLoot.InBattleItem item = pool.GetItem();
        // A PvP team has no water manager, so water is not dropped here.
        if (item == null || item.Type == BattleLoot.InBattleItemType.Water)
            return;

        FxLoot fxLoot = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLoot);
        fxLoot.Init(item.Type, item.AmountPerDrop);
        fxLoot.transform.position = unit.XYZ + new Vector3(UnityEngine.Random.Range(-8, 8), 0, UnityEngine.Random.Range(-8, 8));
    }

    public void Dispose()
    {
        if (canDropItems)
            Events.Instance.UnitKilled -= OnUnitKilled;
    }
}
