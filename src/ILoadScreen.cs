using UnityEngine;

/// <summary>
/// The loading screen as LoadScreenPresenter drives it.
/// </summary>
public interface ILoadScreen
{
    /// <summary>
    /// True once the screen object has been destroyed.
    /// </summary>
    bool IsDestroyed { get; }

    /// <summary>
    /// The screen's component, which runs the presenter's coroutines.
    /// </summary>
    MonoBehaviour MonoBehaviour { get; }

    void Show(bool withProgressBar);
    void Hide();
    void SetProgress(float progress);
    void SetText(string text);
    void SetDebugText(string text);
    void SetButtonEnabled(bool enabled);
    void SetButtonText(string text);
    void SetSlowLoadingIndicatorVisible(bool visible);
}
