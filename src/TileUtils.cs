/*
 * Converts between diamond-grid map coordinates and world positions for 160 by 80 tiles, and
 * answers neighbour questions on that grid. The eight neighbour offsets form one clockwise ring,
 * which the rotation helpers step through with wraparound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TileUtils
{
    public const int TileWidth = 160;
    public const int TileHeight = 80;

    /// <summary>
    /// Starts at (1,0) and goes clockwise; GetNextOffset relies on this order.
    /// </summary>
    public static readonly List<Vector2> NeighbourOffsetsClockwise;

    static TileUtils()
    {
        var l = new List<Vector2>();
        l.Add(new Vector2(1.0f, 0.0f));
        l.Add(new Vector2(1.0f, -1.0f));
        l.Add(new Vector2(0.0f, -1.0f));
        l.Add(new Vector2(-1.0f, -1.0f));
        l.Add(new Vector2(-1.0f, 0.0f));
        l.Add(new Vector2(-1.0f, 1.0f));
        l.Add(new Vector2(0.0f, 1.0f));
        l.Add(new Vector2(1.0f, 1.0f));
        NeighbourOffsetsClockwise = l;
    }

    public static Vector2
    Map2RealCoords(Vector2 coord)
    {
        // Example: map (2,1) gives x = (2-1)*80 = 80 and y = (2+1)*40 = 120.
        var x = (coord.x - coord.y) * (TileWidth / 2);
        var y = (coord.x + coord.y) * (TileHeight / 2);
        return new Vector2(x, y);
    }

    public static Vector2 RealCoordsToMap(Camera mainCamera, Vector2 screenPos)
    {
        var pos = (Vector2)mainCamera.ScreenToWorldPoint(screenPos);
        // Inverse of Map2RealCoords: world y/80 + x/160 recovers map x, and y/80 - x/160 recovers
        // map y.
        var xplusy = pos.y / TileHeight + pos.x / TileWidth;
        var xminusy = pos.y / TileHeight - pos.x / TileWidth;

        // The int cast truncates toward zero, so negatives are shifted down by one first; e.g.
        // -0.3 becomes -1.3 and then -1, not 0.
        if (xplusy < 0)
        {
            xplusy -= 1;
        }
        if (xminusy < 0)
        {
            xminusy -= 1;
        }

        // We need to trim fractional part since adjacent cells sorted wrong:
        // x = -0.1 and x = 0.1 should be adjacent.
        return new Vector2((int)xplusy, (int)xminusy);
    }
        
    public static Vector2
    GetUpLeftCoord(Vector2 fromCoord)
    {
        return fromCoord + new Vector2(0.0f, 1.0f);
    }

    public static Vector2
    GetUpRightCoord(Vector2 fromCoord)
    {
        return fromCoord + new Vector2(1.0f, 0.0f);
    }

    public static Vector2
    GetDownLeftCoord(this Vector2 fromCoord)
    {
        return fromCoord + new Vector2(-1.0f, 0.0f);
    }

    public static Vector2
    GetDownRightCoord(this Vector2 fromCoord)
    {
        return fromCoord + new Vector2(0.0f, -1.0f);
    }

    public static Vector2 GetNextClockwiseOffset(Vector2 offset)
    {
        return GetNextOffset(offset, true);
    }

    public static Vector2 GetNextCounterclockwiseOffset(Vector2 offset)
    {
        return GetNextOffset(offset, false);
    }

    static Vector2 GetNextOffset(Vector2 offset, bool isClockwise)
    {
        // Only the eight unit offsets are meant here; zero or anything more than one step away
        // throws.
        if (offset == Vector2.zero || Math.Abs(offset.x) > 1.0f || Math.Abs(offset.y) > 1.0f)
        {
            throw new InvalidOperationException();
        }

        int idx = NeighbourOffsetsClockwise.FindIndex(v => v == offset);
        int nextIdx;
        if (isClockwise)
        {
            // e.g. clockwise from (1,1) at index 7 wraps to index 0, which is (1,0).
            nextIdx = (idx + 1) % NeighbourOffsetsClockwise.Count;
        }
        else
        {
            // Counterclockwise wraps index 0 to the last entry, so (1,0) steps back to (1,1).
            nextIdx = idx != 0 ? idx - 1 : NeighbourOffsetsClockwise.Count - 1;
        }
        return NeighbourOffsetsClockwise[nextIdx];
    }

    public static bool AreSideNeighbours(Vector2 coord1, Vector2 coord2)
    {
        if (coord1 == coord2)
        {
            return false;
        }
        // A Manhattan distance of 1 means the cells share an edge; diagonal steps such as (1,1)
        // give 2 and are excluded.
        return Math.Abs(coord1.x - coord2.x) + Math.Abs(coord1.y - coord2.y) == 1;
    }

    public static bool AreNeighbours(Vector2 coord1, Vector2 coord2)
    {
        if (coord1 == coord2)
        {
            return false;
        }
        // Includes diagonals: any of the eight cells within one step on both axes.
        return Math.Abs(coord1.x - coord2.x) <= 1 && Math.Abs(coord1.y - coord2.y) <= 1;
    }
}
