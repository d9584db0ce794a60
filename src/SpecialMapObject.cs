/*
 * Base for objects placed on map tiles. Init stores the tile position, parents and positions the
 * object, then applies the cell color, which subclasses extend. Start builds a reusable bounce
 * that Tap replays and OnDestroy disposes of.
 */
using DG.Tweening;
using UnityEngine;
using Valdavio;

public class SpecialMapObject : MonoBehaviour {
    #region Private serialized fields

    [SerializeField]
    private SpriteRenderer border;
    
    [SerializeField]
    private SpriteRenderer additLabel;

    #endregion

    #region Private fields

    private Vector2 mapPosition;

    private Sequence tileTappedAnim;

    #endregion

    #region Protected
    
    protected Vector2 MapPosition {
        get { return mapPosition; }
    }
    
    protected SpriteRenderer Border {
        get { return border; }
    }
    
    protected SpriteRenderer AdditLabel {
        get { return additLabel; }
    }

    #endregion
    
    #region Interface
    
    /// <summary>
    /// Init the specified map position.
    /// </summary>
    /// <param name="mapPosition">Map position.</param>
    /// <param name="parent">Parent.</param>
    /// <param name="cellColor">Cell color.</param>
    public void Init(Vector2 mapPosition, Transform parent, Cell.Color cellColor) {
        this.mapPosition = mapPosition;
        transform.SetParent(parent, false);
        Vector2 pos = TileUtils.Map2RealCoords(mapPosition);
        transform.localPosition = new Vector3(pos.x, pos.y, -5);
        UpdateByColor(cellColor);
    }
    
    /// <summary>
    /// Tap this instance.
    /// </summary>
    public void Tap() {
        // Tap does nothing until Start has built the sequence.
        if (tileTappedAnim != null)
        {
            tileTappedAnim.Restart(true);
        }
    }
    
    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    protected virtual void OnDestroy () {
        if (tileTappedAnim != null)
        {
            tileTappedAnim.Kill();
        }
    }

    #endregion


    protected virtual void Start()
    {
        // The sequence is paused and not auto-killed so that Restart can replay it on every tap,
        // which is why OnDestroy has to kill it explicitly.
        tileTappedAnim = DOTween.Sequence().Pause().SetAutoKill(false);

        // The target is fixed from the Y at Start time: the object rises 26 units in 0.1 s and the
        // yoyo loop brings it back, 0.2 s in total.
        tileTappedAnim.Append(transform.DOLocalMoveY(transform.localPosition.y + 26f, 0.1f).SetLoops(2, LoopType.Yoyo));

    }

    #region Overrides

    public virtual void UpdateByColor(Cell.Color cellColor)
    {
        // Objects stay hidden for color values 0 and 1 and are shown from 2 upward.
        gameObject.SetActive((int)cellColor >= 2);

       
    }

    #endregion
}
