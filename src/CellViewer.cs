/*
 * Drives the look of one map cell. Init places it from the cell's map coordinate, stores the
 * special materials and registers itself with the cell. After that, Show, SetShadowEnabled,
 * SetReward and the jump methods update it. Jumps are DOTween moves on local Y around a stored
 * rest height, so a new jump replaces the running one instead of stacking on it.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Shows one map cell: the tile sprite in the material of its colour, the side shadows, the
/// blocked mark and the reward icon; jumps when tapped or when its state changes.
/// </summary>
public class CellViewer : MonoBehaviour
{
    public const float JumpDurationSec = 0.2f;

    private const float JumpHeight = 10f;
    private const float HighJumpHeight = 20f;

    [SerializeField]
    private SpriteRenderer tile;

    [SerializeField]
    private GameObject shadowLeft;

    [SerializeField]
    private GameObject shadowRight;

    [SerializeField]
    private GameObject blockedMark;

    [SerializeField]
    private RewardIcon rewardIcon;

    private Material defaultMaterial;
    private Material blackMaterial;
    private Material preGreenMaterial;
    private Material permanentlyBlockedMaterial;
    private Tween jumpTween;
    private float restY;

    public Cell Cell { get; private set; }

    public void Init(Cell cell, Sprite tileSprite, Material black, Material preGreen, Material permanentlyBlocked)
    {
        Cell = cell;
        blackMaterial = black;
        preGreenMaterial = preGreen;
        permanentlyBlockedMaterial = permanentlyBlocked;

        name = "Cell " + cell.X + " " + cell.Y;
        Vector2 pos = TileUtils.Map2RealCoords(cell.Coord);
        transform.localPosition = new Vector3(pos.x, pos.y, 0f);
        // Rest height for jumps; each jump restarts from here.
        restY = pos.y;

        if (tile != null)
        {
            // Captured before any Show swaps the material, so it is the tile's own material and
            // the one that cells with no special colour return to.
            defaultMaterial = tile.material;
            tile.sprite = tileSprite;
        }

        cell.AttachViewer(this);
        Show(cell.CellType, cell.CellColor, cell.IsPermanentlyBlocked, cell.CellStatus == Cell.Status.Blocked);
        SetReward(false, Cell.VisualCellReward.OneItem);
    }

    /// <summary>
    /// Hidden cells draw nothing; the others use the material of their colour.
    /// </summary>
    public void Show(Cell.Type type, Cell.Color color, bool isPermanentlyBlocked, bool isBlocked)
    {
        if (tile != null)
        {
            tile.enabled = color != Cell.Color.None;
            Material material = defaultMaterial;
            // A permanent block wins over colour, then Black, then PreGreen. A missing special
            // material leaves the tile's current material in place.
            if (isPermanentlyBlocked)
                material = permanentlyBlockedMaterial;
            else if (color == Cell.Color.Black)
                material = blackMaterial;
            else if (color == Cell.Color.PreGreen)
                material = preGreenMaterial;
            if (material != null)
                tile.material = material;
        }

        if (blockedMark != null)
            blockedMark.SetActive(type == Cell.Type.None && color == Cell.Color.PreGreen && (isBlocked || isPermanentlyBlocked));
    }

    public void SetShadowEnabled(bool left, bool enabled)
    {
        var shadow = left ? shadowLeft : shadowRight;
        if (shadow != null)
            shadow.SetActive(enabled);
    }

    public void SetReward(bool visible, Cell.VisualCellReward reward)
    {
        if (rewardIcon == null)
            return;
        rewardIcon.gameObject.SetActive(visible);
        if (visible)
            rewardIcon.Set(reward);
    }

    /// <summary>
    /// Feedback for a tile opened with fuel.
    /// </summary>
    public void SpendStamina()
    {
        Jump(true);
    }

    public void Jump(bool high)
    {
        // Killing the running tween and snapping back to rest keeps repeated taps from lifting the
        // cell higher each time.
        if (jumpTween != null)
            jumpTween.Kill();
        var position = transform.localPosition;
        position.y = restY;
        transform.localPosition = position;
        // The move goes up over half the duration and a yoyo brings it back, so a jump lasts
        // JumpDurationSec in all. A high jump from rest y 5 reaches 25 after 0.1 s and is back at
        // 5 after 0.2 s.
        jumpTween = transform.DOLocalMoveY(restY + (high ? HighJumpHeight : JumpHeight), JumpDurationSec / 2f)
            .SetLoops(2, LoopType.Yoyo);
    }

    /// <summary>
    /// Jumps and takes the look of the cell's coming state.
    /// </summary>
    public void JumpTo(Cell.Type type, Cell.Color color)
    {
        // Both blocked flags are passed as false, so this look never shows the blocked mark or the
        // permanently blocked material.
        Show(type, color, false, false);
        Jump(false);
    }

    private void OnDestroy()
    {
        if (jumpTween != null)
            jumpTween.Kill();
    }
}
