/*
 * Singleton holding per-set tile map data: a CellCollection per set, mission coordinates and
 * permanently blocked groups read from Resources text files, and tile rewards parsed from config
 * dictionaries. Init must run first, because OnLoad builds each set's CellCollection from the
 * mission and blocked-group lists it loaded. CleanupBeforeOnLoad must come before OnLoad, since it
 * creates the list that OnLoad fills. The CellCollection property and everything using it, such as
 * the border queries and free-coordinate picking, act on the active set chosen by SetManager.
 * Rewards arrive through LoadItems, separate from the save cycle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using SaveGame;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;


public class TilesStorage : CommonReader, ISaveable
{
    private static TilesStorage instance = new TilesStorage();
    /// <summary>
    /// Keyed by set number 1 to MAX_SETS_COUNT; null until CleanupBeforeOnLoad creates it, so
    /// CellCollection and saving need a prior load.
    /// </summary>
    private SortedList<int, CellCollection> cellCollections;
    /// <summary>
    /// Set number mapped to a list of mission number to map coordinate.
    /// </summary>
    private SortedList<int, SortedList<int, Vector2>> missionCoords = new SortedList<int, SortedList<int, Vector2>>(8);
    private SortedList<int, List<PermanentlyBlockedCellGroup>> blockedGroups =
            new SortedList<int, List<PermanentlyBlockedCellGroup>>();

    /// <summary>
    /// Filled by LoadItems; GetRewardsForSet checks the key before reading.
    /// </summary>
    private Dictionary<int, List<TileRewardData>> tileRewards = new Dictionary<int, List<TileRewardData>>();

    /// <summary>
    /// Returned by GetRandomFreeCoord when no free tile lies in range.
    /// </summary>
    public static readonly Vector2 FAILCOORD = new Vector2(-999, -999);

    private TilesStorage() : base(string.Empty)
    {
    }

    public static TilesStorage Instance
    {
        get { return instance; }
    }

    public CellCollection CellCollection
    {
        // The SortedList indexer throws if the active set has no loaded collection.
        get { return this.cellCollections[SetManager.Instance.ActiveSet]; }
    }

    public void Init()
    {
        this.LoadAllMissions();
        this.LoadPermanentlyBlockedGroups();
    }

    private Vector2 CreateTileCoords(Cell.Type tileType, int mission)
    {
        Vector2 missionCoord;
        // Searches a 7 by 7 square centred on the mission with inclusive bounds, e.g. a mission at
        // (10,4) checks x 7 to 13 and y 1 to 7.
        this.CellCollection.GetCoordForMission(mission, out missionCoord);
        var xdiapason = new Vector2(missionCoord.x - 3, missionCoord.x + 3);
        var ydiapason = new Vector2(missionCoord.y - 3, missionCoord.y + 3);
        return GetRandomFreeCoord(xdiapason, ydiapason);
    }

    public IEnumerable<int> GetMissions(int set)
    {
        // Throws if Init never loaded this set.
        return missionCoords[set].Keys;
    }

    #region ISaveable Members

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Sets are numbered from 1, not 0, here and in every other loop over sets.
        for (int set = 1; set <= MapGenerator.MAX_SETS_COUNT; set++)
        {
            CellCollection collection = cellCollections[set];
            collection.OnSave(saverLocal, saverServer, set);
        }
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        // Recreated rather than reused, so OnLoad starts empty and its Add calls do not hit keys
        // that already exist.
        cellCollections = new SortedList<int, CellCollection>(MapGenerator.MAX_SETS_COUNT);
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        for (int set = 1; set <= MapGenerator.MAX_SETS_COUNT; set++)
        {
            // Needs the mission and blocked-group entries that Init loaded for every set, or the
            // indexers throw.
            var collection = new CellCollection(set, missionCoords[set], blockedGroups[set]);
            collection.OnLoad(loaderLocal, loaderServer, set);
            cellCollections.Add(set, collection);
        }
    }

    #endregion

    public Vector2 GetMapHorizontalBorders()
    {
        IEnumerable<Cell> mainTiles = CellCollection.MainTiles;
        // Screen x grows with X - Y on this grid, so the extremes of that difference over coloured
        // tiles give the left and right edges. Min throws if no tile has a colour.
        int lowestCellXYDiff = mainTiles.Where(c => c.CellColor != Cell.Color.None).Min(t => t.X - t.Y);
        int highestCellXYDiff = mainTiles.Where(c => c.CellColor != Cell.Color.None).Max(t => t.X - t.Y);
        Cell leftmostCell = mainTiles.First(c => c.X - c.Y == lowestCellXYDiff);
        Cell rightmostCell = mainTiles.First(c => c.X - c.Y == highestCellXYDiff);
        // Scaled by half the tile width; e.g. differences -3 and 5 give (-240, 400).
        return new Vector2(leftmostCell.X - leftmostCell.Y, rightmostCell.X - rightmostCell.Y) * 160f / 2;
    }

    public Vector2 GetMapVerticalBorders()
    {
        IEnumerable<Cell> mainTiles = CellCollection.MainTiles;
        // Screen y grows with X + Y, so the lowest and highest sums over coloured tiles give the
        // bottom and top.
        int lowestCellXYSum = mainTiles.Where(c => c.CellColor != Cell.Color.None).Min(t => t.X + t.Y);
        int highestCellXYDiff = mainTiles.Where(c => c.CellColor != Cell.Color.None).Max(t => t.X + t.Y);
        Cell lowestCell = mainTiles.First(c => c.X + c.Y == lowestCellXYSum);
        Cell highestCell = mainTiles.First(c => c.X + c.Y == highestCellXYDiff);
        // The +1 adds one half tile height of 40; e.g. sums 0 and 6 give (40, 280).
        return new Vector2(lowestCell.X + lowestCell.Y + 1, highestCell.X + highestCell.Y + 1) * 80f / 2;
    }

    private Vector2 GetRandomFreeCoord(Vector2 xrange, Vector2 yrange)
    {
        var result = TilesStorage.FAILCOORD;
        var freeCoords = new List<Vector2>();
        // Both ends of each range are inclusive.
        for (var x = (int) xrange.x; x <= xrange.y; x++)
        for (var y = (int) yrange.x; y <= yrange.y; y++)
        {
            var coordToCheck = new Vector2(x, y);
            if (!this.IsFreeTile(coordToCheck))
                continue;

            freeCoords.Add(coordToCheck);
        }

        // FAILCOORD means every coordinate in range was missing or black.
        if (freeCoords.Count == 0)
        {
            return result;
        }

        // Random.Range with int arguments excludes the maximum, so the index stays within the
        // list.
        var freeCoordIndex = Random.Range(0, freeCoords.Count);
        result = freeCoords[freeCoordIndex];
        return result;
    }

    private bool IsFreeTile(Vector2 coord)
    {
        var tile = this.CellCollection.GetCell(coord);

        // Missing and black cells count as occupied; any other colour, None included, is free.
        if (tile == null)
            return false;

        if (tile.CellColor == Cell.Color.Black)
            return false;

        return true;
    }

    private void LoadAllMissions()
    {
        // Loaded once; later Init calls keep the existing data.
        if (this.missionCoords.Count > 0)
            return;
        for (var set = 1; set <= MapGenerator.MAX_SETS_COUNT; set++)
        {
            var coords = new SortedList<int, Vector2>();
            var source = (Resources.Load("Sets/" + set + "/missions")) as TextAsset;
            // A missing file stops the whole loop, so later sets get no entry.
            if (source == null)
            {
                Debug.LogError("Cannot load missions file");
                return;
            }

            var fields = source.text;
            if (!string.IsNullOrEmpty(fields))
            {
                // Flat space-separated triples of mission number, x and y; e.g. "1 3 5 2 4 6" puts
                // mission 1 at (3,5) and mission 2 at (4,6). A repeated mission number throws in
                // SortedList.Add.
                var data = fields.Split(' ');
                for (var i = 0; i < data.Length; i += 3)
                {
                    var number = Convert.ToInt32(data[i]);
                    var x = Convert.ToInt32(data[i + 1]);
                    var y = Convert.ToInt32(data[i + 2]);
                    var coord = new Vector2(x, y);
                    coords.Add(number, coord);
                }
            }
            else
            {
                Debug.LogErrorFormat("No missions for set {0}", set);
            }
            this.missionCoords.Add(set, coords);
        }
    }

    private void LoadPermanentlyBlockedGroups()
    {
        // Loaded once, like the missions.
        if (this.blockedGroups.Count > 0)
            return;
        for (var set = 1; set <= MapGenerator.MAX_SETS_COUNT; set++)
        {
            var groups = new List<PermanentlyBlockedCellGroup>();
            var source = (Resources.Load("Sets/" + set + "/blocked_groups")) as TextAsset;
            if (source == null)
            {
                Debug.LogError("Cannot load info about permnently blocked groups");
                return;
            }

            var fields = source.text;
            if (!string.IsNullOrEmpty(fields))
            {
                // Lines come in pairs: x y pairs of cells to block, then x y pairs of cells that
                // unblock them. An empty block line ends reading; an empty unblock line skips that
                // group, and the next line read is treated as a block line.
                using (var reader = new StringReader(fields))
                {
                    while (true)
                    {
                        var blockedCoords = reader.ReadLine();
                        if (string.IsNullOrEmpty(blockedCoords))
                            break;
                        var unblockCoords = reader.ReadLine();
                        if (string.IsNullOrEmpty(unblockCoords))
                            continue;
                        var blockCoordsList = new List<Vector2>();
                        var unblockCoordsList = new List<Vector2>();
                        var blockedData = blockedCoords.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                        var unblockData = unblockCoords.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
                        // Reads values two at a time, e.g. "2 3 4 5" gives (2,3) and (4,5).
                        for (var i = 0; i < blockedData.Count(); i += 2)
                            blockCoordsList.Add(new Vector2(Convert.ToInt32(blockedData[i]), Convert.ToInt32(blockedData[i + 1])));
                        for (var i = 0; i < unblockData.Count(); i += 2)
                            unblockCoordsList.Add(new Vector2(Convert.ToInt32(unblockData[i]), Convert.ToInt32(unblockData[i + 1])));
                        groups.Add(new PermanentlyBlockedCellGroup(blockCoordsList, unblockCoordsList));
                    }
                }
            }
            // Unlike missions, an empty file still stores an empty group list for the set.
            this.blockedGroups.Add(set, groups);
        }
    }

    public IEnumerable<int> FindClickableMissionIds()
    {
        var allClickableMissions = new HashSet<int>();

        // Times the search over every available set for the log line.
        var stopwatch = Stopwatch.StartNew();
        foreach (var set in SetManager.Instance.AvailableSets)
        {
            // The HashSet merges mission ids found in more than one set.
            allClickableMissions.UnionWith(cellCollections[set].FindClickableMissionIds());
        }
        stopwatch.Stop();

        var missionsList = string.Join(", ", allClickableMissions.Select(i => i.ToString()).ToArray());
        // Prints the duration as seconds.milliseconds, e.g. 1.042.
        Debug.Log($"FindClickableMissionIds duration {(int)stopwatch.Elapsed.TotalSeconds}.{stopwatch.Elapsed.Milliseconds.ToString("D3")}. Missions: {missionsList}");

        return allClickableMissions;
    }

    #region CommonReader methods

    public override void ClearLoadedItems()
    {
        tileRewards.Clear();
    }

    public List<TileRewardData> GetRewardsForSet(int setId)
    {
        // Throws if LoadItems has not run.
        if (!tileRewards.ContainsKey(setId))
            throw new System.Exception("Failed to GetRewardsForSet " + setId);
        return tileRewards[setId];
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int id = 0;
        // Creates an empty list per set first so every set key exists. Calling LoadItems again
        // without ClearLoadedItems throws on the repeated Add.
        for (int set = 1; set <= MapGenerator.MAX_SETS_COUNT; ++set)
        {
            tileRewards.Add(set, new List<TileRewardData>());
        }

        // Reads tileReward_0, tileReward_1 and so on until GetValues returns null, so a gap in ids
        // ends loading.
        while (true)
        {
            Dictionary<string, object> values = GetValues(dict, "tileReward_" + id, false);
            if (values == null)
                break;

            TileRewardData reward = TileRewardData.Parse(id, values);
            // A reward whose set is outside 1 to MAX_SETS_COUNT throws here because the key is
            // missing.
            tileRewards[reward.Set].Add(reward);

            ++id;
        }

        return true;
    }

    #endregion

    #region TileRewardData implementation

    /// <summary>
    /// One reward placed on a tile: its set, map position and reward text, kept unparsed.
    /// </summary>
    public class TileRewardData
    {
        public int Set { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public string UnparsedQuestReward { get; private set; }

        public static TileRewardData Parse(int id, Dictionary<string, object> values)
        {
            object setObj = null;
            object positionObj = null;
            object rewardObj = null;

            // All three keys are required; a missing one throws with the id.
            if (!values.TryGetValue("set", out setObj))
                throw new System.Exception("TileRewardData: 'set' not found for id " + id);
            if (!values.TryGetValue("position", out positionObj))
                throw new System.Exception("TileRewardData: 'position' not found for id " + id);
            if (!values.TryGetValue("reward", out rewardObj))
                throw new System.Exception("TileRewardData: 'reward' not found for id " + id);

            int set = 0;
            int x = 0;
            int y = 0;
            if (!int.TryParse(setObj.ToString(), out set))
                throw new System.Exception("TileRewardData: incorrect format for 'set': " + setObj.ToString());
            // Position must be two integers separated by a semicolon and a space, e.g. "3; -2"
            // gives X 3 and Y -2.
            string[] parts = positionObj.ToString().Split(new[] { "; " }, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2
                || !int.TryParse(parts[0], out x)
                || !int.TryParse(parts[1], out y))
                throw new System.Exception("TileRewardData: incorrect format for 'position': " + positionObj.ToString());

            TileRewardData data = new TileRewardData();
            data.Set = set;
            data.X = x;
            data.Y = y;
            data.UnparsedQuestReward = rewardObj.ToString();
            return data;
        }
    }
    #endregion
}
