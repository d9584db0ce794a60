using UnityEngine;

/// <summary>
/// Represents a common bundle scriptable menu, which contains a reference to a common menu.
/// </summary>
public abstract class CommonBundleScriptableMenu : ScriptableObject
{
    /// <summary>
    /// Assigned in the inspector; Menu returns null if left unset.
    /// </summary>
    [SerializeField]
    private CommonMenu menu;

    /// <summary>
    /// Gets the common menu associated with this scriptable object.
    /// </summary>
    public CommonMenu Menu { get { return this.menu; } }
}
