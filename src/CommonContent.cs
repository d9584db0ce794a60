using System;
using UnityEngine;

/// <summary>
/// Represents the common content for a menu.
/// </summary>
public class CommonContent : MonoBehaviour
{
    /// <summary>
    /// Event invoked when the content is closed.
    /// </summary>
    public event Action OnContentClosed = () => { };

    /// <summary>
    /// Gets or sets the swipe handler for the content.
    /// </summary>
    public ISwipeHandler SwipeHandler { get; set; }

    /// <summary>
    /// Gets a value indicating whether the content is active.
    /// </summary>
    protected bool IsContentActive { get; private set; }

    /// <summary>
    /// Called when the close button is pressed.
    /// </summary>
    protected void OnClosePressed()
    {
        // Subscribers are called directly; the event starts with an empty handler so it is never
        // null unless a caller assigns null.
        this.OnContentClosed();
    }

    /// <summary>
    /// Activates the content.
    /// </summary>
    public void Activate()
    {
        // Activate and Deactivate are idempotent, so OnActivated and OnDeactivated run once per
        // real state change even if called repeatedly.
        if (this.IsContentActive)
        {
            return;
        }

        this.IsContentActive = true;
        this.OnActivated();
    }

    /// <summary>
    /// Deactivates the content.
    /// </summary>
    public void Deactivate()
    {
        if (!this.IsContentActive)
        {
            return;
        }

        this.IsContentActive = false;
        this.OnDeactivated();
    }

    /// <summary>
    /// Called when the content is activated.
    /// </summary>
    protected virtual void OnActivated() { }

    /// <summary>
    /// Called when the content is deactivated.
    /// </summary>
    protected virtual void OnDeactivated() { }
}
