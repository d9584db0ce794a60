/*
 * Presents the tile map: it turns taps on map cells into battle launches, reward menus or
 * stamina-paid tile openings, and animates what changes when a tile opens. An opening is computed
 * by cloning the CellCollection, completing the last tapped tile in the clone and diffing every
 * main tile against its clone twin. The changed cells then jump in a wave that starts at the
 * opened tile's neighbours, clockwise, and spreads one step per side contact and two per other
 * contact. CoAnimateCompletedMission consumes the pending mission id, grants and flies the
 * rewards, and on a first win runs the opening wave, using skipWaveExp so tile experience is
 * granted only once. Most shared state is held in singletons such as TilesStorage, MissionsStorage
 * and MapController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MapViewer : MonoBehaviour
{
    /// <summary>
    /// Pairs a live map cell with its state in the cloned collection after the opening; Order is
    /// the wave step at which it jumps.
    /// </summary>
    private class AnimatedCell
    {
        public AnimatedCell(Cell cell, Cell futureCell)
        {
            this.Cell = cell;
            this.FutureCell = futureCell;
            // int.MaxValue marks an unassigned order, so any real order from the wave compares
            // lower and replaces it.
            this.Order = int.MaxValue;
        }

        public Cell Cell { get; private set; }
        public Cell FutureCell { get; private set; }
        public int Order { get; set; }
    }

    /// <summary>
    /// Picks where a clockwise sweep should start: the first neighbour in list order that has no
    /// animated neighbour one position counterclockwise around the opened tile, i.e. the head of a
    /// clockwise run. With all eight neighbours present there is no such gap, so a random one is
    /// chosen.
    /// </summary>
    private static int FindNeighbourIndexToAnimateFirst(Cell lastOpenedCell, List<AnimatedCell> neighbours)
    {
        if (neighbours.Count == 8)
        {
            return UnityEngine.Random.Range(0, neighbours.Count);
        }

        for (var i = 0; i < neighbours.Count; ++i)
        {
            var neighbour = neighbours[i];
            var offset = neighbour.Cell.Coord - lastOpenedCell.Coord;
            var nextOffset = TileUtils.GetNextCounterclockwiseOffset(offset);
            var nextCoord = lastOpenedCell.Coord + nextOffset;
            // If the position one step counterclockwise is also animated, this neighbour sits
            // inside a run and the loop moves on.
            var neighbourInfo = neighbours.FindIndex(n => n.Cell.Coord == nextCoord);
            if (neighbourInfo == -1)
            {
                return i;
            }
        }

        // Reached only when every listed neighbour has an animated neighbour one step
        // counterclockwise.
        throw new InvalidOperationException("firstAnimatedNeighbourIndex == -1");
    }

    /// <summary>
    /// Returns the neighbours starting at firstNeighbourIndex, then in NeighbourOffsetsClockwise
    /// order, wrapping around and skipping positions with no animated neighbour. Example with an
    /// 8-entry offsets list and the first neighbour at offset index 6: positions 7, 0, 1, 2, 3, 4,
    /// 5 are checked in that order.
    /// </summary>
    private static List<AnimatedCell> SortNeighboursClockwise(Cell centerCell, List<AnimatedCell> neighbours, int firstNeighbourIndex)
    {
        var sortedNeighbours = new List<AnimatedCell>();

        sortedNeighbours.Add(neighbours[firstNeighbourIndex]);

        var firstNeighbourOffsetIndex = TileUtils.NeighbourOffsetsClockwise.FindIndex(
            v => v == neighbours[firstNeighbourIndex].Cell.Coord - centerCell.Coord);

        for (var i = 1; i < TileUtils.NeighbourOffsetsClockwise.Count; ++i)
        {
            // The modulo wraps the walk past the end of the offsets list back to its start.
            var nextOffsetIndex = (firstNeighbourOffsetIndex + i) % TileUtils.NeighbourOffsetsClockwise.Count;
            var nextCoord = centerCell.Coord + TileUtils.NeighbourOffsetsClockwise[nextOffsetIndex];
            var nextNeighbourIndex = neighbours.FindIndex(n => n.Cell.Coord == nextCoord);
            if (nextNeighbourIndex != -1)
            {
                sortedNeighbours.Add(neighbours[nextNeighbourIndex]);
            }
        }

        return sortedNeighbours;
    }
    
    /// <summary>
    /// Assigns each animated cell its jump step: the sorted neighbours get 0, 1, 2 and so on in
    /// clockwise order, then orders spread outward as a shortest-path relaxation where a side
    /// neighbour costs 1 and any other neighbour 2. Example: sorted neighbours A, B, C get 0, 1, 2;
    /// a cell touching C by a side gets 3, and a cell touching only A, not by a side, gets 2.
    /// </summary>
    private static void BeginOrdersWave(List<AnimatedCell> animatedCells, List<AnimatedCell> neighbours)
    {
        for (var i = 0; i < neighbours.Count; ++i)
        {
            neighbours[i].Order = i;
        }

        // Seeds the work list with the cells that already have an order; it grows while the loop
        // below walks it.
        var activeCells = animatedCells.Where(c => c.Order != int.MaxValue).ToList();

        int j;
        // A cell is appended again each time its order drops, so its neighbours are relaxed with
        // the lower value; the loop ends once no cell improves.
        for (j = 0; j < activeCells.Count; ++j)
        {
            var cell = activeCells[j];
            foreach (var suspectCell in animatedCells)
            {
                if (!TileUtils.AreNeighbours(suspectCell.Cell.Coord, cell.Cell.Coord))
                {
                    continue;
                }

                int newOrder;
                if (TileUtils.AreSideNeighbours(suspectCell.Cell.Coord, cell.Cell.Coord))
                {
                    newOrder = cell.Order + 1;
                }
                else
                {
                    newOrder = cell.Order + 2;
                }

                // Only strictly lower orders are applied, which stops two adjacent cells from
                // re-queueing each other endlessly.
                if (newOrder < suspectCell.Order)
                {
                    suspectCell.Order = newOrder;
                    activeCells.Add(suspectCell);
                }
            }
        }

        if (activeCells.Count == j)
        {
            // Animated cells that no chain of neighbours links to the opened tile's neighbours
            // keep int.MaxValue, and that raises here.
            var unassignedOrder = animatedCells.Any(c => c.Order == int.MaxValue);
            if (unassignedOrder)
            {
                throw new InvalidOperationException("not all orders assigned");
            }
        }
    }

    [UnityEngine.SerializeField]
    private ScrollMap scrollMap;

    [UnityEngine.SerializeField]
    private MissionPrefab missionPrefab;

    [UnityEngine.SerializeField]
    private Canvas mapBackgroundCanvas;

    [UnityEngine.SerializeField]
    private Image mapBackground;

    public bool IsAnimatingReward { get; set; }

    // Set when the mission reward already granted the tile experience for the next opening wave.
    private bool skipWaveExp;

    public MapHighlighter Highlighter { get; private set; } = new MapHighlighter();

    /// <summary>
    /// Resets IsAnimatingReward when the component wakes.
    /// </summary>
    private void Awake()
    {
        this.IsAnimatingReward = false;
    }

    private void Start()
    {
        // Dividing the screen size by the canvas scale factor gives the background's size in
        // canvas units so it covers the screen; e.g. a 1920x1080 screen at scale 2 gives 960x540.
        this.mapBackgroundCanvas.scaleFactor = MapController.Instance.ScaleFactor;
        this.mapBackground.rectTransform.sizeDelta =
            new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height) /
            this.mapBackgroundCanvas.scaleFactor;

        // The handler is removed again in OnDestroy.
        this.scrollMap.Tapped += this.OnScrollMapTapped;
    }

    private void OnDestroy()
    {
        this.scrollMap.Tapped -= this.OnScrollMapTapped;
    }

    /// <summary>
    /// Handles a tap at a screen position; nothing happens until unlockables are shown, or when the
    /// point maps to no cell.
    /// </summary>
    private void OnScrollMapTapped(Vector2 coord)
    {
        if (!MapLoader.Instance.IsShowUnlockablesFinished)
        {
            return;
        }

        var originalCoord = TileUtils.RealCoordsToMap(MapController.Instance.MainCamera, coord);
        var cell = TilesStorage.Instance.CellCollection.GetCell(originalCoord);

        if (cell == null)
        {
            return;
        }

        var needUpdate = false;

        if (cell.CellType == Cell.Type.Mission)
        {
            var missionId = ((MissionPrefab) cell.MapObject).MissionId;
            // The >= comparison relies on the Cell.Color enum order, counting PreGreen and every
            // value with a higher underlying number. With the mission passer on, such a mission is
            // passed at once without a battle.
            if (cell.CellColor >= Cell.Color.PreGreen && Settings.Instance.LocalSave.IsMissionPasserOn)
            {
                ForceMissionPass(cell);
                needUpdate = true;
            }
            else if (cell.CellColor >= Cell.Color.PreGreen &&
                     (!Settings.Instance.LocalSave.IsMissionPasserOn || MissionsStorage.Instance.IsMissionCompleted(missionId)))
            {
                // Any PreGreen-or-higher mission reaching here has the passer off, so its battle
                // menu opens after the tap delay; lower colors fall through to a plain tap.
                TapCellAndDoAction(cell, delegate
                {
                    MenuManager.Instance.Present<EnterTheBattleMenu>(
                        m => m.Init(MissionsStorage.Instance.Missions[missionId], false),
                        MenuManager.PresentMenuOptions.None);
                });
            }
            else
            {
                cell.Tap();
            }
        }
        else if (
            cell.CellColor == Cell.Color.Green ||
            cell.CellColor == Cell.Color.Black || 
            cell.CellStatus == Cell.Status.Blocked ||
            cell.IsPermanentlyBlocked)
        {
            // A green tile with a waiting reward opens its reward menu after the tap delay; every
            // other cell in this group just reacts to the tap.
            if (cell.CellColor == Cell.Color.Green && cell.RewardStatus == Cell.Reward.Waiting)
            {
                TapCellAndDoAction(cell, delegate
                {
                    MenuManager.Instance.Present<TileRewardMenu>(m => m.Init(cell), MenuManager.PresentMenuOptions.None);
                });
            }
            else
            {
                cell.Tap();
            }
        }
        else if (cell.CellColor == Cell.Color.PreGreen && cell.CellStatus == Cell.Status.EnoughStamina)
        {
            // Stamina is compared against the configured tile cost; when short, the stamina menu
            // opens and nothing is spent or opened.
            var stamina = WebConfigParams.Instance.StaminaSpendTile;
            if (StaminaManager.Instance.Stamina < stamina)
            {
                MenuManager.Instance.Present<StaminaMenu>();
            }
            else
            {
                StaminaManager.Instance.Remove(stamina);
                cell.Viewer.SpendStamina();

                // The tile is recorded as tapped and the opening animation is started on
                // MapLoader's coroutine runner before cell.Tap runs.
                TilesStorage.Instance.CellCollection.AddTappedTileByCoord(cell.Coord);
                MapLoader.Instance.StartCoroutine(MapLoader.Instance.CoAnimateLastOpenedNonMissionTile());

                cell.Tap();
                needUpdate = true;

                TutorialStorage.Instance.UpdateTutorial("tutorialStaminaTile", 1);
            }
        }

        // Scroll bounds and shadows are refreshed only after the two branches that add tapped
        // tiles: a forced mission pass or a stamina opening.
        if (needUpdate)
        {
            MapController.Instance.MapScroller.ReqireScrollZoneUpdate();
            TilesStorage.Instance.CellCollection.UpdateShadows();
        }
    }

    private void TapCellAndDoAction(Cell cell, Action action)
    {
        MapController.Instance.StartCoroutine(CoTapCellAndDoAction(cell, action));
    }

    /// <summary>
    /// Taps at once; with an action, the invisible UI blocker stays on for 0.2 s and is released
    /// before the action runs. With a null action only the tap happens.
    /// </summary>
    private IEnumerator CoTapCellAndDoAction(Cell cell, Action action)
    {
        cell.Tap();

        if ( action != null)
        {
            MapController.Instance.SetInvisibleUIBlockerActive(true);
            yield return new WaitForSeconds(0.2f);
            MapController.Instance.SetInvisibleUIBlockerActive(false);

            action();
        }
    }

    public void DrawMissionsAndRewards()
    {
        // Existing mission objects are destroyed before new ones are created and attached.
        this.DestroyCellMapObjects(Cell.Type.Mission);

        this.InstantiateMissionTiles(this.missionPrefab);

        TilesStorage.Instance.CellCollection.DrawRewards();
    }

    private void DestroyCellMapObjects(Cell.Type cellType)
    {
        var cells = TilesStorage.Instance.CellCollection.MainTiles.Where(c => c.CellType == cellType);
        foreach (var cell in cells)
        {
            cell.DestroyMapObject();
        }
    }

    /// <summary>
    /// MissionCoords pairs a mission id (Key) with a map coord (Value); coords with no cell are
    /// skipped, and each new prefab is attached to its cell before InitMission receives coord,
    /// tiles, color and id.
    /// </summary>
    private void InstantiateMissionTiles(MissionPrefab prefab)
    {
        var cells = TilesStorage.Instance.CellCollection;
        foreach (var missionCoord in cells.MissionCoords)
        {
            var cell = cells.GetCell(missionCoord.Value);
            if (cell != null)
            {
                var missionTile = Instantiate(prefab);
                cell.SetSpecialMapObject(missionTile);
                missionTile.InitMission(missionCoord.Value, MapController.Instance.Map.Tiles, cell.CellColor, missionCoord.Key);
            }
        }
    }

    /// <summary>
    /// Reads and clears MissionIdToGiveReward, so a repeat call finds 0 and stops. On a first win
    /// (Wins == 1) the opening wave runs after the reward animation.
    /// </summary>
    public IEnumerator CoAnimateCompletedMission()
    {
        var missionId = MissionsStorage.Instance.MissionIdToGiveReward;
        MissionsStorage.Instance.MissionIdToGiveReward = 0;

        if (missionId == 0)
        {
            yield break;
        }

        var missionData = MissionsStorage.Instance.GetMissionData(missionId, false);
        if (missionData == null)
        {
            Debug.LogWarning("Mission data not found for id: " + missionId);
            yield break;
        }

        var isFirstWin = (missionData.Wins == 1);
        CellViewer lastOpenedCellViewer = null;
        if (isFirstWin)
        {
            var cells = TilesStorage.Instance.CellCollection;
            // Last() throws on an empty TappedTiles, so a first win needs at least one tapped
            // tile. The viewer is captured before the reward step.
            var lastOpenedCell = cells.GetCell(cells.TappedTiles.Last());
            lastOpenedCellViewer = lastOpenedCell.Viewer;
        }

        var mission = MissionsStorage.Instance.GetMission(missionId);
        if (mission != null)
        {
            yield return StartCoroutine(CoAnimateAndGiveMissionReward(mission));
        }

        if (isFirstWin && lastOpenedCellViewer != null)
        {
            // When the mission is known, the reward step has already granted tile experience for
            // this first win, so the wave is told to skip it; the wave clears the flag itself.
            this.skipWaveExp = mission != null;
            yield return StartCoroutine(CoAnimateLastOpenedTile());
        }
    }

    /// <summary>
    /// After 0.1 s, flies the reward from the weekly event button's position.
    /// </summary>
    private IEnumerator CoStartFlyingReward(QuestReward reward)
    {
        yield return new WaitForSeconds(0.1f);
        Game.Instance.FlyingRewardAnimator.AnimateReward(reward, 
            (RewardType rewardType, FlyingRewardAnimator.Positions positions) =>
            {
                var startPosition = MenuManager.Instance.BottomButtonsPanel.WeeklyEventButton.transform.position;
                positions.StartPosition = new FlyingMoney.AnimPosition(startPosition, null);
            });
    }

    /// <summary>
    /// Returns the main tiles, other than the opened one, whose clone twin differs in color,
    /// permanent block or blocked-by offsets; these are the cells the wave jumps.
    /// </summary>
    private List<AnimatedCell> GetAnimatedCells(IEnumerable<Cell> mainTiles, CellCollection clone, Cell lastOpenedCell)
    {
        var animatedCells = new List<AnimatedCell>();

        // One set is reused for every cell and cleared before each fill.
        var set = new HashSet<Vector2>();

        foreach (var cell in mainTiles)
        {
            if (cell == lastOpenedCell)
            {
                continue;
            }

            var futureCell = clone.GetCell(cell.Coord);
            var needAnimate = cell.CellColor != futureCell.CellColor ||
                              cell.IsPermanentlyBlocked != futureCell.IsPermanentlyBlocked;
            if (!needAnimate)
            {
                set.Clear();
                foreach (var value in cell.BlockedByOffsets)
                {
                    set.Add(value);
                }
                // SequenceEqual compares element by element in enumeration order, after the set
                // has dropped any repeated current offsets.
                needAnimate = !set.SequenceEqual(futureCell.BlockedByOffsets);
            }

            if (needAnimate)
            {
                animatedCells.Add(new AnimatedCell(cell, futureCell));
            }
        }

        return animatedCells;
    }

    /// <summary>
    /// Consumes skipWaveExp, computes the future map by completing the last tapped tile in a clone,
    /// applies it to the opened tile at once, then jumps each changed cell by Order, granting tile
    /// experience before the first jump unless it is being skipped.
    /// </summary>
    public IEnumerator CoAnimateLastOpenedTile()
    {
        var giveExp = !this.skipWaveExp;
        this.skipWaveExp = false;
        var cells = TilesStorage.Instance.CellCollection;
        // The clone takes the state change so the live collection can be compared against it and
        // updated cell by cell.
        var clone = cells.Clone();

        var lastOpenedCoord = cells.TappedTiles.Last();
        var lastOpenedCell = cells.GetCell(lastOpenedCoord);

        clone.MakeCellCompleted(clone.TappedTiles.Last());
        // The opened tile takes its new state at once; the others follow it in the wave below.
        lastOpenedCell.CopyFrom(clone.GetCell(lastOpenedCoord));

        var animatedCells = GetAnimatedCells(cells.MainTiles, clone, lastOpenedCell);

        // The map's load replays every tapped tile, so the last one may hold its opening already: nothing to animate.
        if (animatedCells.Count == 0)
        {
            yield break;
        }

        // Only cells adjacent to the opened tile seed the wave; with none, every order stays
        // int.MaxValue and the stable sort keeps list order.
        var animatedNeighbours = animatedCells.Where(
            c => TileUtils.AreNeighbours(c.Cell.Coord, lastOpenedCell.Coord)).ToList();

        if (animatedNeighbours.Count > 0)
        {
            var firstAnimatedNeighbourIndex = FindNeighbourIndexToAnimateFirst(lastOpenedCell, animatedNeighbours);
            var sortedNeighbours = SortNeighboursClockwise(lastOpenedCell, animatedNeighbours, firstAnimatedNeighbourIndex);

            BeginOrdersWave(animatedCells, sortedNeighbours);
        }

        var activeCells = animatedCells.ToList();
        var jumpedCells = 0;
        if (activeCells.Count > 0)
        {
            // OrderBy sorts the whole list once, when the foreach starts, so orders lowered inside
            // the loop do not move cells already in the sequence.
            var orderedSequence = from c in activeCells orderby c.Order select c;
            foreach (var animatedCell in orderedSequence)
            {
                // Experience is granted once per wave, before any cell has jumped, while the live
                // cells still match the diff that GiveExpFromOpenedTiles recomputes.
                if (jumpedCells == 0 && giveExp)
                {
                    this.GiveExpFromOpenedTiles();
                }

                var cell = animatedCell.Cell;
                var futureCell = animatedCell.FutureCell;

                // The viewer animates toward the future type and color while the model takes the
                // future state at once.
                cell.Viewer.JumpTo(futureCell.CellType, futureCell.CellColor);
                cell.CopyFrom(futureCell);

                yield return new WaitForSeconds(CellViewer.JumpDurationSec);

                // Cells that are tapped in the clone are also marked completed after their jump.
                if (clone.TappedTiles.Contains(cell.Coord))
                {
                    cell.MakeCompleted();
                }

                jumpedCells++;

                // Lowers the orders of animated neighbours by the same 1-or-2 step rule as
                // BeginOrdersWave.
                foreach (var neighbourCell in futureCell.EnumerateNeighbours())
                {
                    var neighbourPosition = animatedCells.FindIndex(n => n.Cell.Coord == neighbourCell.Coord);
                    if (neighbourPosition != -1)
                    {
                        var neighbour = animatedCells[neighbourPosition];
                        var isSideNeighbour = TileUtils.AreSideNeighbours(
                            neighbour.Cell.Coord, futureCell.Coord);
                        var order = animatedCell.Order + (isSideNeighbour ? 1 : 2);
                        neighbour.Order = Mathf.Min(neighbour.Order, order);
                    }
                }

                // 3/30 s is 0.1 s, so each cell takes JumpDurationSec plus 0.1 s before the next
                // one starts.
                const float jumpInterval = 3f / 30f;
                yield return new WaitForSeconds(jumpInterval);
            }
        }
    }

    /// <summary>
    /// Rebuilds the wave's future-state diff and adds the active set's per-tile experience to the
    /// rank stash for the opened tile and for each changed cell whose future state is a green
    /// non-mission cell. Example: the opened tile and three changed neighbours all turning green
    /// add four times expToAdd.
    /// </summary>
    public void GiveExpFromOpenedTiles()
    {
        var expToAdd = SetManager.Instance.GetExpForOpenedTile(SetManager.Instance.ActiveSet);
        var cells = TilesStorage.Instance.CellCollection;
        var clone = cells.Clone();

        var lastOpenedCoord = cells.TappedTiles.Last();
        var lastOpenedCell = cells.GetCell(lastOpenedCoord);

        clone.MakeCellCompleted(clone.TappedTiles.Last());

        this.GiveExpFromOpenedTile(clone.GetCell(lastOpenedCell.Coord), expToAdd);

        var animatedCells = this.GetAnimatedCells(cells.MainTiles, clone, lastOpenedCell);

        foreach (var cell in animatedCells)
        {
            this.GiveExpFromOpenedTile(cell.FutureCell, expToAdd);
        }
    }

    private void GiveExpFromOpenedTile(Cell cell, int expToAdd)
    {
        if (this.IsSuitableForGettingExp(cell))
        {
            RankStorage.Instance.AddXPToStash(expToAdd);
        }
    }

    private bool IsSuitableForGettingExp(Cell cell)
    {
        return cell.CellType != Cell.Type.Mission && cell.CellColor == Cell.Color.Green;
    }

    /// <summary>
    /// Flies expToAnimate XP from above the tile, or calls onFinish at once for a cell that gives
    /// no experience. As an iterator, its body runs only when started as a coroutine or enumerated.
    /// </summary>
    private IEnumerator AnimateExperienceFromTile(Cell animatingCell, int expToAnimate, Action onFinish)
    {
        if (!this.IsSuitableForGettingExp(animatingCell))
        {
            if (onFinish != null)
            {
                onFinish();
            }

            yield break;
        }

        // 80f / 2f puts the start 40 world units above the tile; the point goes through the main
        // camera's viewport into the HUD camera's world space.
        var pos = animatingCell.Viewer.transform.position + Vector3.up * 80f / 2f;
        var viewportPoint = MapController.Instance.MainCamera.WorldToViewportPoint(pos);
        var screenPoint =
            MapController.Instance.CanvasHUD.worldCamera.ViewportToWorldPoint(viewportPoint);

        var reward = new QuestReward();
        reward.XP = expToAnimate;
        Game.Instance.FlyingRewardAnimator.AnimateReward(reward, 
            (rewardType, positions) => positions.StartPosition = new FlyingMoney.AnimPosition(screenPoint, null), 
            onFinish);
    }

    /// <summary>
    /// Grants a mission's rewards, then after a 2.5 s pause (skipped with the mission passer) jumps
    /// the cell, replays stars and flies the reward from above the cell, ending when the flight
    /// reports completion. Without a mission cell nothing is granted; without a mission object
    /// rewards are granted but not animated.
    /// </summary>
    private IEnumerator CoAnimateAndGiveMissionReward(MissionInfo missionInfo)
    {
        var missionId = missionInfo.Id;
        var cells = TilesStorage.Instance.CellCollection;
        var lastPlayedCell = cells.GetCellByMission(missionId);
        if (lastPlayedCell == null)
        {
            Debug.LogWarning("Last played cell not found for mission: " + missionId);
            yield break;
        }

        var tile = (MissionPrefab)lastPlayedCell.MapObject;
        if (tile != null)
        {
            tile.HideStars();
        }

        var reward = this.GiveAllRewardsForCompletedMission(missionInfo);

        if (!Settings.Instance.LocalSave.IsMissionPasserOn)
        {
            yield return new WaitForSeconds(2.5f);
        }

        if (tile == null)
        {
            yield break;
        }

        lastPlayedCell.Viewer.Jump(true);
        // Started without yield, so the stars animate alongside the flying reward.
        this.StartCoroutine(((MissionPrefab) lastPlayedCell.MapObject).AnimateStars());

        var rewardCell = TilesStorage.Instance.CellCollection.GetCellByMission(missionId);
        rewardCell.UpdateRewardIcon();
        // Mission id 0 starts from the main camera's position instead; either start is raised 35
        // units.
        var pos = (missionId == 0 ? Camera.main.transform.position : rewardCell.MapObject.transform.position);
        pos.y += 35f;
        var viewportPoint = MapController.Instance.MainCamera.WorldToViewportPoint(pos);
        var screenPoint = MapController.Instance.CanvasHUD.worldCamera.ViewportToWorldPoint(viewportPoint);

        var isAnimationCompleted = false;
        Game.Instance.FlyingRewardAnimator.AnimateReward(reward, 
            (rewardType, positions) => positions.StartPosition = new FlyingMoney.AnimPosition(screenPoint, null),
            () => isAnimationCompleted = true);
        
        // Polled once per frame until the completion callback sets the flag.
        while (!isAnimationCompleted)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Force-passes every mission of the active set, cell by cell.
    /// </summary>
    public void ForceOpenCurrentSet()
    {
        var missions = TilesStorage.Instance.GetMissions(SetManager.Instance.ActiveSet);
        foreach (var missionId in missions)
        {
            var cell = TilesStorage.Instance.CellCollection.GetCellByMission(missionId);
            this.ForceMissionPass(cell);
        }
    }

    /// <summary>
    /// Records a win for the cell's mission without a battle, stores the reward item indices to
    /// give, clears the extra car flag, marks the tile tapped, reinitializes its mission object and
    /// shows unlockables.
    /// </summary>
    private void ForceMissionPass(Cell cell)
    {
        var missionId = TilesStorage.Instance.CellCollection.GetMissionIdByCoord(cell.Coord);

        var missionData = MissionsStorage.Instance.GetMission(missionId);
        // The win data is read before AddMissionWin records the new win.
        var missionWinData = MissionsStorage.Instance.GetMissionData(missionId);
        MissionsStorage.Instance.AddMissionWin(missionId, 3, 100);

        var reward = MissionsStorage.Instance.CalcActualMissionReward(missionData);
        reward.SaveItemIndicesToGiveAfterMission(missionWinData);

        MissionsStorage.Instance.NeedGiveExtraCarReward = false;

        TilesStorage.Instance.CellCollection.AddTappedTileByMissionId(missionId);
        ((MissionPrefab) cell.MapObject).InitMission(
            cell.Coord,
            MapController.Instance.Map.Tiles,
            cell.CellColor,
            missionId);

        MapLoader.Instance.ShowUnlockables();
    }

    /// <summary>
    /// Builds and grants the full reward: tile experience on a first win, the base reward for first
    /// or repeat wins, pending reward items and the extra car reward. Each pending value is cleared
    /// before use, so a later call does not grant it again.
    /// </summary>
    private QuestReward GiveAllRewardsForCompletedMission(MissionInfo missionInfo)
    {
        var missionId = missionInfo.Id;
        var missionData = MissionsStorage.Instance.GetMissionData(missionId);
        var isFirstWin = missionData.Wins == 1;
        if (isFirstWin)
        {
            this.GiveExpFromOpenedTiles();
        }

        var reward = missionInfo.GetReward(isFirstWin);

        var indicesToGive = MissionsStorage.Instance.ItemIndicesToGiveAfterMission;
        if (indicesToGive != null)
        {
            MissionsStorage.Instance.ItemIndicesToGiveAfterMission = null;
            var possibleReward = new MissionsStorage.PossibleMissionReward(
                MissionsStorage.Instance.Missions[missionId].RewardItems, 0, null);
            var actualReward = new MissionsStorage.ActualMissionReward(possibleReward, indicesToGive);
            actualReward.RegisterRewardItemsGiven(missionData);
            reward += actualReward.Reward;
        }

        if (MissionsStorage.Instance.NeedGiveExtraCarReward)
        {
            MissionsStorage.Instance.NeedGiveExtraCarReward = false;
            MissionsStorage.Instance.SetExtraCarOpen(missionId, missionInfo.ExtraCarInfo.Name);
            reward += QuestReward.Parse(missionInfo.ExtraCarInfo.ExtraReward);
        }

        reward.Give(true, true, DropManager.RandomSeed.Common);
        
        if (SpecialQuestManager.Instance.VictoryVideo.IsWaitingForClaim)
        {
            // Added after Give has run, so that Give call does not include it; it still joins the
            // returned reward that is flown on screen.
            reward += SpecialQuestManager.Instance.VictoryVideo.ClaimReward();
        }
        
        return reward;
    }
}
