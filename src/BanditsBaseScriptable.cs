/*
 * Unity asset storing one inspector-set SpriteHolder, exposed read-only via Sprites.
 */
using UnityEngine;

public class BanditsBaseScriptable : ScriptableObject {
    [SerializeField] private SpriteHolder sprites;

    public SpriteHolder Sprites => sprites;
}
