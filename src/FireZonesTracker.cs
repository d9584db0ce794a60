/*
 * Holds a list of fire zones and reports whether an object lies in any of them; the same zone may
 * be tracked twice, and Untrack removes one copy.
 */
using System.Collections.Generic;

public class FireZonesTracker: IFireZonesTracker
{
    private List<AoeObject> fireZones = new List<AoeObject>();

    public void Track(AoeObject zone)
    {
        fireZones.Add(zone);
    }

    public void Untrack(AoeObject zone)
    {
        fireZones.Remove(zone);   
    }

    public bool IsInAnyFireZone(IBounds obj)
    {
        for (int i = 0; i < fireZones.Count; i++)
        {
            var fireZone = fireZones[i];
            if (fireZone.IsObjectInZone(obj))
                return true;
        }
        return false;
    }
}
