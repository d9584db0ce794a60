using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One tile of a set's map: its place, tile sprite id, type (plain tile or mission), how far the
/// opening has reached it (colour), the cells that block it, an optional tile reward, and the
/// viewer and map object that show it. CellCollection drives the opening rules; a cell only keeps
/// its own state and tells the collection when it turns green.
/// </summary>
public class Cell
{
    /// <summary>
    /// The order matters: CellCollection compares colours (c &lt; Green) and paints neighbours one
    /// step lower (PreGreen - 1 is Black); map objects show from PreGreen (value 2) up.
    /// </summary>
    public enum Color
    {
        None = 0,
        Black = 1,
        PreGreen = 2,
        Green = 3
    }

    public enum Type
    {
        None = 0,
        Mission = 1
    }

    public enum Status
    {
        EnoughStamina = 0,
        Blocked = 1
    }

    public enum Reward
    {
        None = 0,
        Waiting = 1,
        Collected = 2
    }

    /// <summary>
    /// The names are the sprite names of the reward icon.
    /// </summary>
    public enum VisualCellReward
    {
        OneItem,
        TwoItems,
        ThreeItems,
        Case,
        Fuel
    }

    private readonly List<Vector2> blockedByOffsets = new List<Vector2>();
    private CellCollection collection;
    private bool isRewardCollected;

    public Cell(int x, int y, int tileId)
    {
        X = x;
        Y = y;
        TileId = tileId;
    }

    public int X { get; private set; }
    public int Y { get; private set; }
    public int TileId { get; private set; }
    public Vector2 Coord { get { return new Vector2(X, Y); } }

    public Type CellType { get; private set; }
    public Color CellColor { get; private set; }
    public bool IsCompleted { get; private set; }
    public bool IsPermanentlyBlocked { get; private set; }

    /// <summary>
    /// Offsets from this cell to the cells that blocked it.
    /// </summary>
    public IEnumerable<Vector2> BlockedByOffsets { get { return blockedByOffsets; } }

    /// <summary>
    /// Blocked while permanently blocked or while any blocking cell is not completed yet.
    /// </summary>
    public Status CellStatus
    {
        get
        {
            if (IsPermanentlyBlocked)
                return Status.Blocked;
            foreach (var offset in blockedByOffsets)
            {
                var blocker = collection != null ? collection.GetCell(Coord + offset) : null;
                if (blocker == null || !blocker.IsCompleted)
                    return Status.Blocked;
            }
            return Status.EnoughStamina;
        }
    }

    public QuestReward CellReward { get; private set; }

    public Reward RewardStatus
    {
        get
        {
            if (CellReward == null)
                return Reward.None;
            return isRewardCollected ? Reward.Collected : Reward.Waiting;
        }
    }

    public SpecialMapObject MapObject { get; private set; }
    public CellViewer Viewer { get; private set; }

    #region State

    public void UpdateType(Type type)
    {
        CellType = type;
    }

    /// <summary>
    /// Resets the opening state; the type stays, since it comes from the set's missions.
    /// </summary>
    public void Clear()
    {
        CellColor = Color.None;
        IsCompleted = false;
        IsPermanentlyBlocked = false;
        blockedByOffsets.Clear();
        CellReward = null;
        isRewardCollected = false;
        // The map's objects are destroyed with the map, so the cell lets go of them.
        MapObject = null;
        Viewer = null;
    }

    /// <summary>
    /// A copy of the state without viewer and map object, for working out future states.
    /// </summary>
    public Cell Clone()
    {
        var clone = new Cell(X, Y, TileId);
        clone.CopyFrom(this);
        clone.collection = collection;
        return clone;
    }

    public void CopyFrom(Cell other)
    {
        CellType = other.CellType;
        CellColor = other.CellColor;
        IsCompleted = other.IsCompleted;
        IsPermanentlyBlocked = other.IsPermanentlyBlocked;
        blockedByOffsets.Clear();
        blockedByOffsets.AddRange(other.blockedByOffsets);
        CellReward = other.CellReward;
        isRewardCollected = other.isRewardCollected;
        if (MapObject != null)
            MapObject.UpdateByColor(CellColor);
        if (Viewer != null)
            ShowOnViewer();
    }

    /// <summary>
    /// Raises the colour only; returns whether it changed.
    /// </summary>
    public bool UpdateColor(Color color, CellCollection cells)
    {
        if (color <= CellColor)
            return false;
        SetColor(color, cells);
        return true;
    }

    public void ForceUpdateColor(Color color, CellCollection cells)
    {
        SetColor(color, cells);
    }

    private void SetColor(Color color, CellCollection cells)
    {
        collection = cells;
        CellColor = color;
        if (MapObject != null)
            MapObject.UpdateByColor(color);
        if (Viewer != null && !cells.IsMapGenerating)
            ShowOnViewer();
        if (color == Color.Green)
            cells.CheckBlockedGroups(Coord);
    }

    /// <summary>
    /// A blocked cell becomes reachable (PreGreen) but cannot be opened until its blockers are
    /// completed.
    /// </summary>
    public void Block(Vector2 blockerCoord, CellCollection cells, bool isMapGenerating)
    {
        collection = cells;
        var offset = blockerCoord - Coord;
        if (!blockedByOffsets.Contains(offset))
            blockedByOffsets.Add(offset);
        UpdateColor(Color.PreGreen, cells);
    }

    public void Unblock(Vector2 blockerCoord, CellCollection cells)
    {
        collection = cells;
        blockedByOffsets.Remove(blockerCoord - Coord);
        if (Viewer != null && !cells.IsMapGenerating)
            ShowOnViewer();
    }

    public void PermanentlyBlock()
    {
        IsPermanentlyBlocked = true;
    }

    public void PermanentlyUnBlock(CellCollection cells)
    {
        collection = cells;
        IsPermanentlyBlocked = false;
        if (Viewer != null && !cells.IsMapGenerating)
            ShowOnViewer();
    }

    public void MarkAsTapped(CellCollection cells)
    {
        collection = cells;
        IsCompleted = true;
        UpdateColor(Color.Green, cells);
    }

    public void MakeCompleted()
    {
        IsCompleted = true;
    }

    public IEnumerable<Cell> EnumerateNeighbours()
    {
        var cells = collection ?? TilesStorage.Instance.CellCollection;
        for (var i = X - 1; i <= X + 1; i++)
        {
            for (var j = Y - 1; j <= Y + 1; j++)
            {
                if (i == X && j == Y)
                    continue;
                var cell = cells.GetCell(i, j);
                if (cell != null)
                    yield return cell;
            }
        }
    }

    #endregion

    #region Rewards

    public void SetReward(QuestReward reward)
    {
        CellReward = reward;
        isRewardCollected = false;
    }

    public void MarkAsRewardCollected()
    {
        isRewardCollected = true;
        UpdateRewardIcon();
    }

    public void UpdateRewardIcon()
    {
        if (Viewer == null)
            return;
        var waiting = RewardStatus == Reward.Waiting;
        Viewer.SetReward(waiting, waiting ? GetVisualReward(CellReward) : VisualCellReward.OneItem);
    }

    private static VisualCellReward GetVisualReward(QuestReward reward)
    {
        if (reward.Stamina > 0)
            return VisualCellReward.Fuel;
        if ((reward.RandomItems != null && reward.RandomItems.Count > 0) || reward.RandomBuffs > 0 || reward.RandomPaints > 0)
            return VisualCellReward.Case;
        var count = (reward.Items != null ? reward.Items.Values.Sum() : 0) +
                    (reward.CarParts != null ? reward.CarParts.Values.Sum() : 0);
        if (count >= 3)
            return VisualCellReward.ThreeItems;
        return count == 2 ? VisualCellReward.TwoItems : VisualCellReward.OneItem;
    }

    #endregion

    #region View

    public void AttachViewer(CellViewer viewer)
    {
        Viewer = viewer;
    }

    public void SetSpecialMapObject(SpecialMapObject mapObject)
    {
        MapObject = mapObject;
    }

    public void DestroyMapObject()
    {
        if (MapObject != null)
            UnityEngine.Object.Destroy(MapObject.gameObject);
        MapObject = null;
    }

    public void MapDrawingFinished()
    {
        if (Viewer != null)
            ShowOnViewer();
        if (MapObject != null)
            MapObject.UpdateByColor(CellColor);
    }

    /// <summary>
    /// Tap feedback only: the tile and its object bounce.
    /// </summary>
    public void Tap()
    {
        if (Viewer != null)
            Viewer.Jump(false);
        if (MapObject != null)
            MapObject.Tap();
    }

    private void ShowOnViewer()
    {
        Viewer.Show(CellType, CellColor, IsPermanentlyBlocked, CellStatus == Status.Blocked);
    }

    #endregion
}
