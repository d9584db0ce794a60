/*
 * Read-only asset holding one battle set's visuals: parallax and barricade sprite holders plus
 * background and foreground prefab holders. BackgroundManager looks up sprites and prefabs in
 * these holders by string key.
 */
using UnityEngine;

public class SetBattleResourcesScriptable : ScriptableObject
{
    [SerializeField]
    private SpriteHolder parallax;

    [SerializeField]
    private SpriteHolder barricade;

    [SerializeField]
    private PrefabsHolder backgrounds;

    [SerializeField]
    private PrefabsHolder foregrounds;

    public SpriteHolder Parallax
    {
        get { return parallax; }
    }
    
    public SpriteHolder Barricade
    {
        get { return barricade; }
    }

    public PrefabsHolder Backgrounds
    {
        get { return backgrounds; }
    }

    public PrefabsHolder Foregrounds
    {
        get { return foregrounds; }
    }
}
