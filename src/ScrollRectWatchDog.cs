using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Watch dog that recognizes standard UI ScrollRect and puts FPS when it need.
/// </summary>
public class ScrollRectWatchDog : ScrollWatchDogAbstract {
    private ScrollRect scrollView;

    protected override void Awake() {
        base.Awake();
        scrollView = GetComponent<ScrollRect>();
    }

    protected override Vector2 GetScrollVelocity() {
        return scrollView.velocity;
    }
   
}
