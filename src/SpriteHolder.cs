/*
 * Holds a serialized list of sprites. They can be fetched by index, by case-insensitive name, by a
 * formatted name or at random. A name lookup that fails returns null; GetSprite also logs an
 * error, while TryGetSprite reports the miss through its result.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "SpriteHolder.asset", menuName = "Scriptables/SpriteHolder")]
public class SpriteHolder : ScriptableObject {
    [SerializeField]
    List<Sprite> sprites;

    public int Count { get { return this.sprites.Count; } }
    /// <summary>
    /// An index at or past the end yields null, but a negative index is passed to the list.
    /// </summary>
    public Sprite this[int index] { get { return index >= this.sprites.Count ? null : this.sprites[index]; } }

    public bool TryGetSprite(string spriteName, out Sprite sprite) {
        sprite = sprites.Find((s) => { return s.name.Equals(spriteName, StringComparison.OrdinalIgnoreCase); });
        return sprite != null;
    }

    public Sprite GetSprite(string spriteName) {
        Sprite sprite = sprites.Find((s) => { return s.name.Equals(spriteName, StringComparison.OrdinalIgnoreCase); });
        if (sprite == null)
            Debug.LogError("Sprite not found: " + spriteName, this);
        return sprite;
    }

    public Sprite GetSprite(string format, params object[] args) {
        return this.GetSprite(string.Format(format, args));
    }

    public Sprite GetRandomSprite() {
        // The upper bound is exclusive, so any index from 0 to Count - 1 can be chosen. On an
        // empty list, index 0 is read and throws.
        int rnd = UnityEngine.Random.Range(0, this.Count);
        return this.sprites[rnd];
    }
}
