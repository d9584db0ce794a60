using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cells of a set that stay blocked until every one of their neighbour cells is green (see
/// Sets/&lt;set&gt;/blocked_groups: a line of blocked cells, then a line of the neighbours).
/// </summary>
public class PermanentlyBlockedCellGroup
{
    public PermanentlyBlockedCellGroup(List<Vector2> coords, List<Vector2> neighbours)
    {
        Coords = coords;
        Neighbours = neighbours;
    }

    public List<Vector2> Coords { get; private set; }

    public List<Vector2> Neighbours { get; private set; }
}
