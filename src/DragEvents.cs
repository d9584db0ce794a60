/*
 * Forwards the three EventSystem drag callbacks to serialized UnityEvents, so inspector and code
 * listeners receive each PointerEventData unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Re-raises the drag of this object (begin, each move, end) as events others can listen to.
/// </summary>
public class DragEvents : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// A non-generic subclass, because the inspector can only serialize and show a UnityEvent with
    /// a concrete type.
    /// </summary>
    [Serializable]
    public class DragEvent : UnityEvent<PointerEventData> { }

    [SerializeField] private DragEvent beginDrag = new DragEvent();
    [SerializeField] private DragEvent drag = new DragEvent();
    [SerializeField] private DragEvent endDrag = new DragEvent();

    public DragEvent BeginDrag { get { return beginDrag; } }
    public DragEvent Drag { get { return drag; } }
    public DragEvent EndDrag { get { return endDrag; } }

    public void OnBeginDrag(PointerEventData eventData)
    {
        beginDrag.Invoke(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        drag.Invoke(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        endDrag.Invoke(eventData);
    }
}
