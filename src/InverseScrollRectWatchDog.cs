using UnityEngine;

/// <summary>
/// Watch dog that recognizes inverse scroll extended from a standard UI ScrollRect and puts FPS when it need.
/// </summary>
public class InverseScrollRectWatchDog : ScrollWatchDogAbstract {
    private InverseScrollRect scrollView;

    protected override void Awake() {
        base.Awake();
        scrollView = GetComponent<InverseScrollRect>();
    }

    protected override Vector2 GetScrollVelocity() {
        return scrollView.velocity;
    }
 
}
