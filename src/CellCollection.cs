/*
 * Keeps the cell grid for one map set. It loads cells from a text resource, records the player's
 * taps (as tile coordinates or as mission ids) and saves taps and collected reward tiles as
 * space-separated strings. A tap spreads colour and blocking to neighbouring cells through
 * DoCellAction, DoAroundCellAction and FinishCellAction, which call one another recursively. State
 * is rebuilt in a fixed order: ClearCells, then InitStartingCell, then MakeCellCompleted for each
 * stored tap, as ReplayTappedTiles does. Shadows are recomputed when IsMapGenerating goes from
 * true to false.
 */
using SaveGame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CellCollection
{
    #region Types

    /// <summary>
    /// Chooses what DoAroundCellAction does to each neighbour. PaintAcross alone limits the work to
    /// the four neighbours in the same row or column.
    /// </summary>
    private enum AroundMode
    {
        Block,
        Unblock,
        PaintAround,
        PaintAcross
    }

    /// <summary>
    /// Holds either a mission id or a tile coordinate in two ints. The mission form keeps the id in
    /// x and int.MinValue in y, and IsMission tests for that.
    /// </summary>
    public struct TappedTileInfo
    {
        private int x, y;

        public TappedTileInfo(int missionId)
        {
            x = missionId;
            y = int.MinValue;
        }

        /// <summary>
        /// The int casts truncate toward zero, so (2.7, -1.5) is stored as (2, -1).
        /// </summary>
        public TappedTileInfo(Vector2 tileCoord)
        {
            x = (int)tileCoord.x;
            y = (int)tileCoord.y;
        }

        public bool IsMission { get { return y == int.MinValue; } }

        public int MissionId { get { return x; } }

        public Vector2 TileCoord { get { return new Vector2(x, y); } }

        public override string ToString()
        {
            return string.Format("[{0} {1}]", IsMission ? "Mission" : "Tile",
                                              IsMission ? MissionId.ToString() : TileCoord.ToString());
        }
    }
    #endregion

    #region Constructor

    /// <summary>
    /// The mission map and the blocked-group list are kept by reference. Clone passes the same
    /// instances to the copy.
    /// </summary>
    public CellCollection(int setId, SortedList<int, Vector2> missionCoords, List<PermanentlyBlockedCellGroup> blockedGroups)
    {
        this.setId = setId;
        this.missionCoords = missionCoords;
        this.blockedGroups = blockedGroups;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Acts only when the value changes. Turning it off calls MapDrawingFinished. While it is true,
    /// DoAroundCellAction passes it to Cell.Block.
    /// </summary>
    public bool IsMapGenerating
    {
        get
        {
            return isMapGenerating;
        }

        set
        {
            if (isMapGenerating == value)
                return;

            isMapGenerating = value;

            if (!value)
            {
                MapDrawingFinished();
            }
        }
    }

    public IEnumerable<Cell> MainTiles
    {
        get
        {
            return mainTiles.Values;
        }
    }

    /// <summary>
    /// Lazily resolves mission entries to their current coordinate through missionCoords. A mission
    /// id that has no entry there is skipped silently.
    /// </summary>
    public IEnumerable<Vector2> TappedTiles
    {
        get
        {
            foreach (TappedTileInfo i in tappedTiles)
            {
                if (i.IsMission)
                {
                    Vector2 t;
                    if (GetCoordForMission(i.MissionId, out t))
                    {
                        yield return t;
                    }
                }
                else
                {
                    yield return i.TileCoord;
                }
            }
        }
    }

    /// <summary>
    /// Returns the stored list itself, unresolved and in insertion order.
    /// </summary>
    public IEnumerable<TappedTileInfo> RawTappedTiles
    {
        get
        {
            return tappedTiles;
        }
    }

    public Vector2 StartingTile
    {
        get { return startingTile; }
    }

    public IEnumerable<KeyValuePair<int, Vector2>> MissionCoords
    {
        get
        {
            return missionCoords;
        }
    }

    #endregion

    /// <summary>
    /// Cells are copied through Cell.Clone and the tapped list is copied. missionCoords and
    /// blockedGroups are shared with the original. collectedRewardTiles is not copied, so the clone
    /// starts with an empty list.
    /// </summary>
    public CellCollection Clone()
    {
        CellCollection clone = new CellCollection(setId, missionCoords, blockedGroups);
        clone.mainTiles = new Dictionary<Vector2, Cell>(mainTiles.Count);

        foreach (KeyValuePair<Vector2, Cell> c in mainTiles)
        {
            clone.mainTiles.Add(c.Key, c.Value.Clone());
        }

        clone.tappedTiles = new List<TappedTileInfo>(tappedTiles);
        clone.startingTile = startingTile;
        return clone;
    }

    /// <summary>
    /// Each entry is separated by one space. A mission entry is its id, a tile entry is "x:y", and
    /// a reward tile is "x*y". For example, mission 5 and tile (3,4) give "5 3:4". Only saverServer
    /// is written to.
    /// </summary>
    public void OnSave(ISaver saverLocal, ISaver saverServer, int setNumber)
    {
        string tappedTilesStr = string.Join(" ", tappedTiles.Select(i => i.IsMission ? i.MissionId.ToString() : i.TileCoord.x.ToString() + ":" + i.TileCoord.y).ToArray());

        saverServer.SaveItem("TilesStorage.TappedTiles.Set" + setNumber, tappedTilesStr);
        saverServer.SaveItem("TilesStorage.CollectedRewardTiles.Set" + setNumber, string.Join(" ", collectedRewardTiles.Select(t => t.x + "*" + t.y).ToArray()));
    }

    /// <summary>
    /// Reverses OnSave. A one-part entry goes to AddTappedTileByMissionId, which drops unknown ids
    /// with a warning. A two-part entry is read as a coordinate, and any other shape throws. The
    /// add methods drop duplicates. Non-numeric text throws from Convert.ToInt32.
    /// </summary>
    public void OnLoad(ILoader loaderLocal, ILoader loaderServer, int setNumber)
    {
        tappedTiles.Clear();

        string tappedTilesStr = loaderServer.LoadItem("TilesStorage.TappedTiles.Set" + setNumber, string.Empty);
        // A missing or empty value yields no entries, so the list stays empty.
        string[] tappedTilesStrArray = tappedTilesStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (var tileStr in tappedTilesStrArray)
        {
            string[] s = tileStr.Split(new char[] { ':' });

            if (s.Length == 1)
            {
                AddTappedTileByMissionId(Convert.ToInt32(s[0]));
            }
            else if (s.Length == 2)
            {
                AddTappedTileByCoord(new Vector2(Convert.ToInt32(s[0]), Convert.ToInt32(s[1])));
            }
            else
            {
                throw new Exception("TilesStorage.TappedTiles: " + tileStr);
            }
        }

        collectedRewardTiles.Clear();
        // The same local now holds the reward string. Each "x*y" entry is read as it stands. An
        // entry without '*' makes s[1] throw.
        tappedTilesStr = loaderServer.LoadItem("TilesStorage.CollectedRewardTiles.Set" + setNumber, string.Empty);
        {
            string[] ctileStrArray = tappedTilesStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var tileStr in ctileStrArray)
            {
                string[] s = tileStr.Split(new char[] { '*' });
                int x = Convert.ToInt32(s[0]);
                int y = Convert.ToInt32(s[1]);
                collectedRewardTiles.Add(new Vector2(x, y));
            }
        }
    }

    /// <summary>
    /// The linear Contains check keeps the list free of duplicates.
    /// </summary>
    public void AddCollectedRewardTileCoord(Vector2 coord)
    {
        if (!collectedRewardTiles.Contains(coord))
            collectedRewardTiles.Add(coord);
    }

    #region Tap

    /// <summary>
    /// The map is loaded only on the first call, because LoadMapTilesFromFile returns early once
    /// mainTiles has entries. Permanent blocks are applied after every cell's Clear, so the clear
    /// does not undo them.
    /// </summary>
    public void ClearCells()
    {
        LoadMapTilesFromFile();

        foreach (Cell c in mainTiles.Values)
        {
            c.Clear();
        }

        InitBlockedGroups();
    }

    /// <summary>
    /// Needs the map loaded, which ClearCells does first. If the starting tile has no cell, GetCell
    /// returns null and ForceUpdateColor throws.
    /// </summary>
    public void InitStartingCell()
    {
        var cell = GetCell(StartingTile);
        cell.ForceUpdateColor(Cell.Color.PreGreen, this);
        DoCellAction(cell);
    }

    /// <summary>
    /// A mission entry is turned into its coordinate through missionCoords. A coordinate entry that
    /// sits on a mission returns without effect, so mission cells are completed only through their
    /// id.
    /// </summary>
    public void MakeCellCompleted(TappedTileInfo tappedTileInfo)
    {
        Vector2 coord;

        if (tappedTileInfo.IsMission)
        {
            GetCoordForMission(tappedTileInfo.MissionId, out coord);
        }
        else
        {
            coord = tappedTileInfo.TileCoord;
            int missionId;

            if (GetMissionIdByCoord(coord, out missionId))
            {
                return;
            }
        }

        MakeCellCompleted(coord);
    }

    public void MakeCellCompleted(Vector2 coord)
    {
        Cell cell = GetCell(coord);
        MakeCellCompleted(cell);
    }

    /// <summary>
    /// DoCellAction runs both before and after MarkAsTapped. The first call reacts to the state
    /// before the tap, and the second to whatever state MarkAsTapped leaves. A None cell that
    /// becomes completed therefore ends in FinishCellAction.
    /// </summary>
    public void MakeCellCompleted(Cell cell)
    {
        if (cell == null)
            return;

        DoCellAction(cell);
        cell.MarkAsTapped(this);
        DoCellAction(cell);
    }

    /// <summary>
    /// A None cell that is not completed turns PreGreen and blocks its neighbours, and a completed
    /// one runs FinishCellAction. A cell of any other type acts only once completed, painting its
    /// row and column neighbours PreGreen.
    /// </summary>
    void DoCellAction(Cell cell)
    {
        switch (cell.CellType)
        {
            case Cell.Type.None:
                if (!cell.IsCompleted)
                {
                    DoAroundCellAction(AroundMode.Block, cell);
                }
                else
                {
                    FinishCellAction(cell);
                }
                break;
            default:
                if (cell.IsCompleted)
                {
                    DoAroundCellAction(AroundMode.PaintAcross, cell, Cell.Color.PreGreen);
                }
                break;
        }
    }

    /// <summary>
    /// Visits the 3x3 neighbourhood in x-then-y order, skipping the centre and coordinates with no
    /// cell. It returns the neighbours that passed AcrossCondition, and recursive calls spread
    /// further from each of them.
    /// </summary>
    Queue<Cell> DoAroundCellAction(AroundMode mode, Cell cell, Cell.Color cellColor = Cell.Color.None)
    {
        // Without a colour, PaintAcross has nothing to paint, so it returns null instead of a
        // queue.
        if (mode == AroundMode.PaintAcross && cellColor == Cell.Color.None)
            return null;

        int x = cell.X;
        int y = cell.Y;

        // In Block mode the centre is marked PreGreen before its neighbours are touched.
        if (mode == AroundMode.Block)
        {
            cell.ForceUpdateColor(Cell.Color.PreGreen, this);
        }

        Queue<Cell> tilesIteratebleQueue = new Queue<Cell>();

        for (int i = x - 1; i <= x + 1; i++)
        {
            for (int j = y - 1; j <= y + 1; j++)
            {
                if (i == x && j == y)
                {
                    continue;
                }

                Cell c = GetCell(i, j);

                if (c == null)
                {
                    continue;
                }

                if (AcrossCondition(mode, cell, i, j))
                {
                    tilesIteratebleQueue.Enqueue(c);

                    switch (mode)
                    {
                        case AroundMode.Block:
                            c.Block(cell.Coord, this, IsMapGenerating);

                            // A blocked None neighbour has its own eight neighbours painted Black.
                            // A typed neighbour below Green blocks around itself in turn.
                            if (c.CellType == Cell.Type.None)
                            {
                                DoAroundCellAction(AroundMode.PaintAround, c, Cell.Color.Black);
                            }
                            else if (c.CellColor < Cell.Color.Green)
                            {
                                DoAroundCellAction(AroundMode.Block, c);
                            }
                            break;
                        case AroundMode.Unblock:
                            c.Unblock(cell.Coord, this);
                            break;
                        case AroundMode.PaintAround:
                            // A None-type neighbour accepts only Black. A typed neighbour takes
                            // any colour.
                            if (c.CellType != Cell.Type.None || cellColor == Cell.Color.Black)
                                c.UpdateColor(cellColor, this);
                            break;
                        case AroundMode.PaintAcross:
                            // The cascade continues only when UpdateColor reports a change. Each
                            // further ring is painted with the enum value one below cellColor.
                            if (c.UpdateColor(cellColor, this))
                            {
                                // A None neighbour newly painted PreGreen that is not already
                                // Green also blocks around itself.
                                if (c.CellType == Cell.Type.None && cellColor == Cell.Color.PreGreen && c.CellColor != Cell.Color.Green)
                                {
                                    DoAroundCellAction(AroundMode.Block, c);
                                }

                                DoAroundCellAction(AroundMode.PaintAround, c, cellColor - 1);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        return tilesIteratebleQueue;
    }

    /// <summary>
    /// A typed cell paints all eight neighbours Green, and a None cell unblocks them instead. The
    /// returned neighbours are then processed again: None cells still PreGreen block around
    /// themselves, and typed cells at Green or above spread PreGreen across. Neither mode is
    /// PaintAcross, so the queue is never null.
    /// </summary>
    void FinishCellAction(Cell cell)
    {
        AroundMode mode = cell.CellType != Cell.Type.None ? AroundMode.PaintAround : AroundMode.Unblock;
        var tilesIteratebleQueue = DoAroundCellAction(mode, cell, Cell.Color.Green);

        while (tilesIteratebleQueue.Count > 0)
        {
            var currentCell = tilesIteratebleQueue.Dequeue();

            switch (currentCell.CellType)
            {
                case Cell.Type.None:
                    if (currentCell.CellColor == Cell.Color.PreGreen)
                    {
                        DoAroundCellAction(AroundMode.Block, currentCell);
                    }
                    break;
                default:
                    if (currentCell.CellColor >= Cell.Color.Green)
                    {
                        DoAroundCellAction(AroundMode.PaintAcross, currentCell, Cell.Color.PreGreen);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// True for every mode except PaintAcross. Around (5,5), PaintAcross keeps (4,5), (6,5), (5,4)
    /// and (5,6) and drops the diagonals.
    /// </summary>
    bool AcrossCondition(AroundMode mode, Cell cell, int i, int j)
    {
        return mode != AroundMode.PaintAcross || (i == cell.X || j == cell.Y);
    }

    /// <summary>
    /// The duplicate check looks only at coordinate entries, so the first tap on a tile fixes its
    /// place in the list.
    /// </summary>
    public void AddTappedTileByCoord(Vector2 tileCoord)
    {
        if (!tappedTiles.Any(i => !i.IsMission && i.TileCoord == tileCoord))
        {
            tappedTiles.Add(new TappedTileInfo(tileCoord));
        }
    }

    /// <summary>
    /// Unknown mission ids are dropped with a warning, and an id already present is not added
    /// again.
    /// </summary>
    public void AddTappedTileByMissionId(int missionId)
    {
        if (!missionCoords.ContainsKey(missionId))
        {
            Debug.LogWarning("Not found mission for tapped tile, missionId: " + missionId +
                ". Ignore this, if mission was deleted in map editor. Tapped tile will not be added. This message should appear only once.");
            return;
        }

        if (!tappedTiles.Any(i => i.IsMission && i.MissionId == missionId))
        {
            tappedTiles.Add(new TappedTileInfo(missionId));
        }
    }
    #endregion

    #region Init

    /// <summary>
    /// Only the first line is read. Its first two tokens are the starting tile, and the rest are
    /// read as "x y type" triples. For example, "0 0 0 0 1 1 0 2" gives start (0,0) and cells (0,0)
    /// with type 1 and (1,0) with type 2. Mission cells are then retyped. A mission coordinate with
    /// no cell makes GetCell return null and the call throw.
    /// </summary>
    private void LoadMapTilesFromFile()
    {
        // Returns early once loaded, so a reload never adds a duplicate key, which Dictionary.Add
        // would reject by throwing.
        if (mainTiles.Count > 0)
        {
            return;
        }

        TextAsset t = Resources.Load(string.Format(@"Sets/{0}/map", setId)) as TextAsset;

        if (t == null)
        {
            Debug.LogError("Cannot load map for set " + setId);
            return;
        }

        string[] s = t.text.Split(new char[] { '\n' });

        if (s.Length > 0)
        {
            string[] optionsMass = s[0].Split(new char[] { ' ' });
            int i = 2;
            startingTile = new Vector2(Convert.ToInt32(optionsMass[0]), Convert.ToInt32(optionsMass[1]));

            for (; i < optionsMass.Length - 1; i += 3)
            {
                int x = Convert.ToInt32(optionsMass[i]);
                int y = Convert.ToInt32(optionsMass[i + 1]);
                int term = Convert.ToInt32(optionsMass[i + 2]);
                Cell tile = new Cell(x, y, term);
                mainTiles.Add(new Vector2(x, y), tile);
            }
        }

        foreach (var item in missionCoords.Values)
        {
            GetCell(item).UpdateType(Cell.Type.Mission);
        }
    }
    #endregion

    #region Rewards

    public void DrawRewards()
    {
        DrawRewardsTiles();
        DrawRewardsMissions();
    }

    /// <summary>
    /// Rewards come from TilesStorage for this setId, and a reward on a missing cell throws. A
    /// collected tile is marked, and any other tile only gets its icon refreshed.
    /// </summary>
    private void DrawRewardsTiles()
    {
        var a = TilesStorage.Instance.GetRewardsForSet(setId);

        foreach (TilesStorage.TileRewardData tileRewardData in a)
        {
            var c = GetCell(tileRewardData.X, tileRewardData.Y);

            if (c == null)
            {
                throw new Exception("Cell not found for set reward set: " + tileRewardData.Set + "; X: " + tileRewardData.X + "; Y: " + tileRewardData.Y);
            }

            c.SetReward(QuestReward.Parse(tileRewardData.UnparsedQuestReward, null));

            if (collectedRewardTiles.Contains(c.Coord))
                c.MarkAsRewardCollected();
            else
                c.UpdateRewardIcon();
        }
    }

    /// <summary>
    /// Walks the missions of TilesStorage.Instance.CellCollection, which need not be this instance,
    /// for example when this one is a clone.
    /// </summary>
    private void DrawRewardsMissions()
    {
        var cellCollection = TilesStorage.Instance.CellCollection;

        foreach (KeyValuePair<int, Vector2> i in cellCollection.MissionCoords)
        {
            var cell = cellCollection.GetCell(i.Value);

            if (cell == null)
            {
                throw new Exception("Cell not found for mission id: " + i.Key + "; X: " + i.Value.x + "; Y: " + i.Value.y);
            }

            cell.UpdateRewardIcon();
        }
    }
    #endregion

    #region Common

    public Cell GetCellByMission(int missionId)
    {
        Vector2 t;

        if (GetCoordForMission(missionId, out t))
        {
            return GetCell(t);
        }

        return null;
    }

    public Cell GetCell(int x, int y)
    {
        return GetCell(new Vector2(x, y));
    }

    public Cell GetCell(Vector2 coord)
    {
        Cell cell;
        mainTiles.TryGetValue(coord, out cell);
        return cell;
    }

    public bool IsCellVisible(Vector2 coord)
    {
        var c = GetCell(coord);
        if (c == null)
        {
            return false;
        }
        return c.CellColor != Cell.Color.None;
    }

    public bool GetCoordForMission(int missionId, out Vector2 coord)
    {
        return missionCoords.TryGetValue(missionId, out coord);
    }

    /// <summary>
    /// Finds the largest y among missions, then takes the first match in ascending id order, since
    /// SortedList orders by key. With no missions, Max throws.
    /// </summary>
    public Vector2 GetCoordForHighestMission()
    {
        var highestCoord = missionCoords.Max(x => x.Value.y);
        return missionCoords.First(x => x.Value.y == highestCoord).Value;
    }

    /// <summary>
    /// Lazy, yielding mission ids whose cell is currently Green. Every mission coordinate needs a
    /// cell, because a null cell would throw here.
    /// </summary>
    public IEnumerable<int> FindClickableMissionIds()
    {
        foreach (var kvp in missionCoords)
        {
            var cell = GetCell(kvp.Value);

            if (cell.CellColor == Cell.Color.Green)
            {
                yield return kvp.Key;
            }
        }
    }

    /// <summary>
    /// Scans missions in ascending id order and returns the first whose coordinate matches. It
    /// gives -1 and false when none does.
    /// </summary>
    public bool GetMissionIdByCoord(Vector2 coord, out int missionId)
    {
        foreach (var i in missionCoords)
        {
            if (i.Value == coord)
            {
                missionId = i.Key;
                return true;
            }
        }

        missionId = -1;
        return false;
    }

    /// <summary>
    /// A throwing form of the lookup above, for callers that require a mission at the coordinate.
    /// </summary>
    public int GetMissionIdByCoord(Vector2 coord)
    {
        int missionId;

        if (GetMissionIdByCoord(coord, out missionId))
        {
            return missionId;
        }

        throw new InvalidOperationException("Mission not found at coord " + coord);
    }

    /// <summary>
    /// Rebuilds the grid from scratch, then replays the taps in their stored order, because each
    /// tap's effect depends on the cells left by earlier ones.
    /// </summary>
    private void ReplayTappedTiles()
    {
        ClearCells();
        InitStartingCell();

        foreach (var t in tappedTiles)
        {
            MakeCellCompleted(t);
        }
    }

    #endregion

    #region Blocked Groups

    /// <summary>
    /// Cells listed in a group that are absent from the map are logged and skipped.
    /// </summary>
    void InitBlockedGroups()
    {
        foreach (var bg in blockedGroups)
        {
            foreach (var c in bg.Coords)
            {
                var cell = GetCell(c);

                if (cell == null)
                {
                    Debug.LogWarning("cell not found " + c);
                    continue;
                }

                cell.PermanentlyBlock();
            }
        }
    }

    /// <summary>
    /// Only groups whose neighbour list contains coord are checked. Such a group is unblocked once
    /// all its neighbour cells are Green, and a later call can unblock it again.
    /// </summary>
    public void CheckBlockedGroups(Vector2 coord)
    {
        foreach (var bg in blockedGroups)
        {
            if (!bg.Neighbours.Contains(coord))
                continue;

            if (IsAllNeighboursAreGreen(bg.Neighbours))
                UnblockGroup(bg.Coords);
        }
    }

    /// <summary>
    /// A neighbour coordinate with no cell does not prevent the result from being true.
    /// </summary>
    bool IsAllNeighboursAreGreen(List<Vector2> neighbours)
    {
        foreach (Vector2 c in neighbours)
        {
            var cell = GetCell(c);
            if (cell != null && cell.CellColor != Cell.Color.Green)
                return false;
        }

        return true;
    }

    void UnblockGroup(List<Vector2> group)
    {
        foreach (var c in group)
        {
            var cell = GetCell(c);
            if (cell != null)
                cell.PermanentlyUnBlock(this);
        }
    }

    #endregion

    #region Shadows

    /// <summary>
    /// Tells every cell that drawing is done, then recomputes shadows.
    /// </summary>
    public void MapDrawingFinished()
    {
        foreach (var cell in MainTiles)
        {
            cell.MapDrawingFinished();
        }

        UpdateShadows();
    }

    public void UpdateShadows()
    {
        // avoid game lag (update only painted cells)
        foreach (var cell in MainTiles.Where(c => c.CellColor != Cell.Color.None))
        {
            UpdateShadows(cell);
        }
    }

    /// <summary>
    /// A shadow is shown when the diagonal cell below is missing or has no colour. The true side
    /// goes with down-left, and the false side with down-right.
    /// </summary>
    public void UpdateShadows(Cell cell)
    {
        cell.Viewer.SetShadowEnabled(true, !IsCellVisible(cell.Coord.GetDownLeftCoord()));
        cell.Viewer.SetShadowEnabled(false, !IsCellVisible(cell.Coord.GetDownRightCoord()));
    }

    #endregion

    /// <summary>
    /// Holds the cells keyed by coordinate. It is empty until the first ClearCells, and its keys
    /// are never replaced.
    /// </summary>
    private Dictionary<Vector2, Cell> mainTiles = new Dictionary<Vector2, Cell>();
    /// <summary>
    /// Holds the taps in the order they were first added, which is the order ReplayTappedTiles
    /// applies them.
    /// </summary>
    private List<TappedTileInfo> tappedTiles = new List<TappedTileInfo>();
    private List<Vector2> collectedRewardTiles = new List<Vector2>();
    /// <summary>
    /// Maps mission id to coordinate, sorted by id. Several lookups rely on this ascending order.
    /// </summary>
    private SortedList<int, Vector2> missionCoords = new SortedList<int, Vector2>();
    private Vector2 startingTile;
    private List<PermanentlyBlockedCellGroup> blockedGroups;
    private bool isMapGenerating;
    private int setId;
}
