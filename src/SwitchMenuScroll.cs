/*
 * Turns drags over this rect into OnFlick events that carry the position and delta in the rect's
 * local coordinates, using the nearest ancestor camera. Events are raised only while IsEnabled is
 * true. High frame rate is requested on each drag step and released at drag end or on destroy.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SwitchMenuScroll : MonoBehaviour, ISwipeHandler, IInitializePotentialDragHandler, IDragHandler, IEndDragHandler {
    private Camera mainCamera;
    private bool isDragging;
    private RectTransform rectTransform;
    private Vector2 prevPos;
    private string fpsSender;

    public event Action<Vector2, Vector2> OnFlick = delegate {};
    public event Action OnFlickEnded = delegate {};

    public bool IsEnabled { get; set; }

    void Awake() {
        // Gives each subclass its own key for pushing and popping the frame rate request.
        fpsSender = typeof(SwitchMenuScroll).Name + "_" + this.GetType().Name;
        rectTransform = transform as RectTransform;
        mainCamera = this.FindCamera();
    }

    /// <summary>
    /// Releases the request even if the object is destroyed in the middle of a drag.
    /// </summary>
    void OnDestroy() {
        FpsManager.Instance.PopFps(fpsSender);
    }

    private Camera FindCamera() {
        for (Transform parent = transform.parent; parent != null; parent = parent.parent) {
            Camera camera = parent.GetComponent<Camera>();

            if (camera != null) {
                return camera;
            }
        }

        Debug.LogWarning("SwitchMenuScroll, can not find camera");

        return null;
    }

    void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData) {
        isDragging = false;
    }

    void IDragHandler.OnDrag(PointerEventData eventData) {
        if (!IsEnabled) {
            return;
        }

        Vector2 position;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, mainCamera, out position);
        Vector2 delta;

        // The first step measures from the press position, so movement made before dragging began
        // is kept. Example: press at (0,0) and first drag at (12,3) give a delta of (12,3).
        if (!isDragging) {
            isDragging = true;
            Vector2 startPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.pressPosition, mainCamera, out startPosition);
            delta = position - startPosition;
            prevPos = position;
        } else {
            delta = position - prevPos;
            prevPos = position;
        }

        OnFlick(position, delta);
        FpsManager.Instance.PushHighFps(fpsSender);
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData) {
        // Ends only a drag that began while enabled, raising OnFlickEnded and releasing the frame
        // rate request once.
        if (isDragging) {
            OnFlickEnded();
            isDragging = false;
            FpsManager.Instance.PopFps(fpsSender);
        }
    }
}
