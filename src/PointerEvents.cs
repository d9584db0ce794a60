using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Re-raises pointer presses and releases on this object as events others can listen to.
/// </summary>
public class PointerEvents : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Serializable]
    public class PointerEvent : UnityEvent<PointerEventData> { }

    [SerializeField] private PointerEvent pointerDown = new PointerEvent();
    [SerializeField] private PointerEvent pointerUp = new PointerEvent();

    public PointerEvent PointerDown { get { return pointerDown; } }
    public PointerEvent PointerUp { get { return pointerUp; } }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDown.Invoke(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerUp.Invoke(eventData);
    }
}
