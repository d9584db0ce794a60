/// <summary>
/// Tracks a magazine: current starts at AmmoOnReload, SpendAmmo lowers it only when enough remains,
/// and Reload sets it to any given count, so IsReloaded is true only when that count equals
/// AmmoOnReload.
/// </summary>
public class AmmoCage
{
    int current;
    
    public int AmmoOnReload { get; private set; }


    public AmmoCage(int ammoOnReload)
    {
        current = AmmoOnReload = ammoOnReload;
    }


    public AmmoCage Clone()
    {
        // The copy starts full, whatever this cage still holds.
        var cage = new AmmoCage(AmmoOnReload);
        return cage;
    }


    public bool CanSpendAmmo(int spendCount)
    {
        if (current >= spendCount) {
            return true;
        }

        return false;
    }

    public void SpendAmmo(int spendCount)
    {
        if (current >= spendCount)
        {
            current -= spendCount;
        }
    }


    public bool IsReloaded()
    {
        return current == AmmoOnReload;
    }

	public void Reload(int ammoOnReload)
	{
		current = ammoOnReload;
	}

    public void LoadConfigAmmoOnReload(int onReload)
    {
	    AmmoOnReload = onReload;
    }
}
