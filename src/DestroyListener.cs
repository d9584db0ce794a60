using UnityEngine;

/// <summary>
/// Tells whether its object is gone or about to go: Destroy only takes effect at the end of the
/// frame, so code running meanwhile checks Destroyed.
/// </summary>
public class DestroyListener : MonoBehaviour
{
    public bool Destroyed { get; private set; }

    /// <summary>
    /// Marks the object as destroyed ahead of its actual destruction.
    /// </summary>
    public void MarkAsDestroyed()
    {
        Destroyed = true;
    }

    private void OnDestroy()
    {
        Destroyed = true;
    }
}
