/*
 * Holds a table of UnitTargetingInfo per creature type behind a static instance;
 * AddUnitTargetingInfo overwrites any existing entry for that type.
 */
using System.Collections.Generic;

public class DataReader
{
    private Dictionary<CreatureTemplate.CreatureType, UnitTargetingInfo> unitTargetingInfos = new Dictionary<CreatureTemplate.CreatureType, UnitTargetingInfo>();

    public DataReader()
    {
    }

    public static DataReader GetInstance()
    {
        return instance;
    }

    public void AddUnitTargetingInfo(CreatureTemplate.CreatureType type, UnitTargetingInfo info)
    {
        unitTargetingInfos[type] = info;
    }

    /// <summary>
    /// Unregistered types get UnitTargetingInfo.Empty rather than null or an exception.
    /// </summary>
    public UnitTargetingInfo GetUnitTargetingInfo(CreatureTemplate.CreatureType type)
    {
        UnitTargetingInfo info;
        if (!unitTargetingInfos.TryGetValue(type, out info))
            info = UnitTargetingInfo.Empty;
        return info;
    }

    private static DataReader instance = new DataReader();
}
