using System.Collections.Generic;

/// <summary>
/// The registered battle objects of a team (UnitRegister).
/// </summary>
public interface IUnitRegister
{
    IEnumerable<ICommonBehaviour> GetUnits(UnitTeam team);
}
