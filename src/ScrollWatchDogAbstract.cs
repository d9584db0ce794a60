/*
 * Raises the frame rate while the user touches, drags or flings the scroll view on this object,
 * and drops it once everything has stopped. Awake hooks pointer and drag event components, adding
 * them if absent. The down and begin-drag events push a high-FPS request through FpsManager under
 * a per-instance sender name. Release events pop the request only when there is no press, no drag
 * and zero velocity. When inertia is still moving the content after release, Update pops the
 * request on the first frame the velocity reaches exactly zero. didPushFps keeps pushes and pops
 * paired, so repeated events never stack requests.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base class for watch dogs that recognize standard UI ScrollRect and its extensions and puts FPS when it need.
/// </summary>
public abstract class ScrollWatchDogAbstract : MonoBehaviour {
    /// <summary>
    /// Shared across all subclasses, so each instance gets a distinct sender such as
    /// "ScrollRectWatchDog1" or "InverseScrollRectWatchDog2".
    /// </summary>
    private static int idGenerator;

    private PointerEvents scrollViewPointerEvents;
    private DragEvents scrollViewDragEvents;

    private bool isPointerDown;
    private bool isDragging;
    private bool didPushFps;
    private string fpsSender;



    protected abstract Vector2 GetScrollVelocity();

    protected virtual void Awake() {
        fpsSender = GetType().Name + ++idGenerator;

        // Reuses an existing event component if one is present, so several listeners can share it.
        scrollViewPointerEvents = GetComponent<PointerEvents>() ?? gameObject.AddComponent<PointerEvents>();
        scrollViewPointerEvents.PointerDown.AddListener(OnPointerDown);
        scrollViewPointerEvents.PointerUp.AddListener(OnPointerUp);

        scrollViewDragEvents = GetComponent<DragEvents>() ?? gameObject.AddComponent<DragEvents>();
        scrollViewDragEvents.BeginDrag.AddListener(OnScrollViewBeginDrag);
        scrollViewDragEvents.EndDrag.AddListener(OnScrollViewEndDrag);

    }

    


    private void OnPointerDown(PointerEventData data) {
        isPointerDown = true;
        PushFps();
    }

    private void OnPointerUp(PointerEventData data) {
        isPointerDown = false;
        // Checks drag and velocity too, because a drag or fling can outlive the pointer press.
        if (NeedPopFps()) {
            PopFps();
        }
    }

    private void OnScrollViewBeginDrag(PointerEventData eventData) {
        PushFps();
        isDragging = true;
    }

    private void OnScrollViewEndDrag(PointerEventData eventData) {
        isDragging = false;
        if (NeedPopFps()) {
            PopFps();
        }
    }

    /// <summary>
    /// Releases the request when the object is disabled or destroyed, so a scroll cut off
    /// mid-gesture does not hold the high frame rate.
    /// </summary>
    private void OnDisable() {
        PopFps();
    }

    private void OnDestroy() {
        PopFps();
    }

    private void Update() {
        if (didPushFps && NeedPopFps()) {
            FpsManager.Instance.PopFps(fpsSender);
            didPushFps = false;
        }
    }


    private bool NeedPopFps() {
        // Needs exact zero velocity. The scroll view's inertia has to settle fully, which may take
        // several frames after the finger lifts.
        return !isPointerDown && !isDragging && GetScrollVelocity() == new Vector2(0, 0);
    }

    private void PushFps() {
        if (!didPushFps) {
            FpsManager.Instance.PushHighFps(fpsSender);
            didPushFps = true;
        }
    }

    private void PopFps() {
        if (didPushFps) {
            FpsManager.Instance.PopFps(fpsSender);
            didPushFps = false;
        }
    }
}
