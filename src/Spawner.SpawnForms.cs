using UnityEngine;

public abstract partial class Spawner
{
    /// <summary>
    /// A unit facing the spawner's own way (Spawner.TeamToDir), in its plain colours.
    /// </summary>
    public CommonUnitBehaviour SpawnUnit(CreatureTemplate.CreatureType visualType, float startXPos, float posZ)
    {
        return SpawnUnit(visualType, startXPos, posZ, TeamToDir(Team));
    }

    /// <summary>
    /// A unit in its plain colours.
    /// </summary>
    public CommonUnitBehaviour SpawnUnit(CreatureTemplate.CreatureType visualType, float startXPos, float posZ,
        int spawnLookDirectionX)
    {
        return SpawnUnit(visualType, startXPos, posZ, spawnLookDirectionX, Colors.DefaultUnitColor);
    }

    /// <summary>
    /// A unit that takes the place of another (a dead unit converted into a new kind). With
    /// fakeResurrectAnim it rises with the resurrect clip of the kind it was converted from;
    /// otherwise it simply appears. needCorpse tells whether the replaced body leaves a corpse:
    /// the caller decides that on the old unit (a disintegrated unit leaves none), so the new unit
    /// does not depend on it.
    /// </summary>
    public CommonUnitBehaviour SpawnUnit(CreatureTemplate.CreatureType unitId, float x, float z, int directionX,
        Color teamColor, CreatureTemplate.CreatureType convertedFrom, int resurrectCounter, bool needCorpse,
        bool fakeResurrectAnim, UnitRandomizer.Bonus randomBonus, bool fromFinalWave = false)
    {
        var resurrectFrom = fakeResurrectAnim ? convertedFrom : CreatureTemplate.CreatureType.None;
        return SpawnUnit(unitId, x, z, directionX, teamColor, resurrectFrom, resurrectCounter, false, fromFinalWave,
            randomBonus);
    }
}
