using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A scroll rect whose content moves against the finger: the content's offset drives a camera, so
/// moving it the other way makes the world follow the finger. Past the content's edges the content
/// may still move by up to elasticClampedZoneSize, more slowly the further it goes, and stays there.
/// </summary>
public class InverseScrollRect : ScrollRect
{
    /// <summary>
    /// How far past the content's edges, per axis in canvas units, a drag may still move it.
    /// </summary>
    public Vector2 elasticClampedZoneSize;

    private bool isDragging;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
        {
            return;
        }
        StopMovement();
        isDragging = true;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (!isDragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
        {
            return;
        }

        Vector2 delta = -eventData.delta;
        if (!horizontal)
        {
            delta.x = 0;
        }
        if (!vertical)
        {
            delta.y = 0;
        }

        Vector2 limit = GetFreeRange();
        Vector2 position = content.anchoredPosition;
        position.x = MoveAxis(position.x, delta.x, limit.x, elasticClampedZoneSize.x);
        position.y = MoveAxis(position.y, delta.y, limit.y, elasticClampedZoneSize.y);

        float deltaTime = Time.unscaledDeltaTime;
        if (deltaTime > 0)
        {
            velocity = (position - content.anchoredPosition) / deltaTime;
        }

        if (position != content.anchoredPosition)
        {
            content.anchoredPosition = position;
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        isDragging = false;
        velocity = Vector2.zero;
    }

    /// <summary>
    /// How far the content may move each way from the centre while still covering the view.
    /// </summary>
    private Vector2 GetFreeRange()
    {
        RectTransform view = viewport != null ? viewport : (RectTransform)transform;
        Vector2 range = (content.rect.size - view.rect.size) / 2;
        return new Vector2(Mathf.Max(0, range.x), Mathf.Max(0, range.y));
    }

    /// <summary>
    /// Within the free range the move is one to one; in the zone past it the move is scaled down
    /// by how deep into the zone the content already is, and it never leaves the zone.
    /// </summary>
    private static float MoveAxis(float position, float delta, float freeRange, float zone)
    {
        float target = position + delta;
        float outside = Mathf.Abs(target) - freeRange;
        if (outside <= 0 || delta == 0)
        {
            return target;
        }
        if (zone <= 0)
        {
            return Mathf.Clamp(target, -freeRange, freeRange);
        }

        bool movingOut = Mathf.Sign(delta) == Mathf.Sign(target);
        if (movingOut)
        {
            float depth = Mathf.Clamp01((Mathf.Abs(position) - freeRange) / zone);
            target = position + delta * (1f - depth);
        }
        float bound = freeRange + zone;
        return Mathf.Clamp(target, -bound, bound);
    }
}
