/// <summary>
/// Pool that clears a panel's event subscribers before returning it to the base pool.
/// </summary>
public class UnitUpgradePanelPool : ObjectPool<UnitUpgradePanel>
{
    public override void ReturnObject(UnitUpgradePanel t)
    {
        t.ClearEventSubscribers();
        base.ReturnObject(t);
    }
}
