/*
 * Maps game concepts (currencies, item rarities, buffs and paints) to a light color. It resolves
 * that color to a sprite through the SpriteHolder's name lookup, and can spawn a rotating light
 * prefab showing that sprite with a tint.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LightsStorage.asset", menuName = "Scriptables/LightsStorage")]
public class LightsStorage : ScriptableObject {
    /// <summary>
    /// Member names are passed through ToString as sprite names, so renaming a member changes which
    /// sprite is looked up.
    /// </summary>
    public enum Color {
        None,
        Blue,
        DarkRed,
        Green,
        LightBlue,
        Magenta,
        Red,
        White,
        Yellow,
        YellowGreen
    }
    [SerializeField]
    SpriteHolder lights;
    [SerializeField]
    FxRotatingLight rotatingLightPrefab;

	public Sprite Get(LightsStorage.Color color) {
        return this.lights.GetSprite( color.ToString());
    }

    /// <summary>
    /// Spins map to Red, Prem to Green, and every other currency to Yellow.
    /// </summary>
    public Sprite Get(InGameCurrencies currency) {
        if (currency == InGameCurrencies.Spins) 
            return this.Get(Color.Red);
        if (currency == InGameCurrencies.Prem) 
            return this.Get(Color.Green);
        return this.Get(Color.Yellow);
    }

    public Sprite Get(CollectableItem item) {
        return this.Get(item.Type);
    }

    /// <summary>
    /// An unlisted item type throws, whereas the buff overload falls back to White.
    /// </summary>
    public Sprite Get(ItemType item) {
        switch (item) {
            case ItemType.CommonItem:
                return this.Get(Color.White);
            case ItemType.RareItem:
                return this.Get(Color.Magenta);
            case ItemType.LegendaryItem:
                return this.Get(Color.Yellow);
            default:
                throw new System.Exception("Unknown item type to get lights sprite: " + item.ToString());
        }
    }

    public Sprite Get(BuffManager.Type buff) {
        switch (buff) {
            case BuffManager.Type.EnhancedTeam:
                return Get(Color.Red);
            case BuffManager.Type.ImprovedGenerator:
                return Get(Color.LightBlue);
            case BuffManager.Type.EnergyDrink:
                return Get(Color.Magenta);
            default:
                return Get(Color.White);
        }
    }

    /// <summary>
    /// Every paint maps to Blue; the parameter is not read.
    /// </summary>
    public Sprite Get(PaintManager.Paint paint) {
        return Get(Color.Blue);
    }

    /// <summary>
    /// spriteType is this class's Color enum and picks the sprite, while spriteColor is a Unity
    /// tint. Passing false keeps the prefab's local transform relative to parent.
    /// </summary>
    public FxRotatingLight SpawnLight(Color spriteType, Transform parent, UnityEngine.Color spriteColor) {
        Sprite lightSprite = Get(spriteType);
        FxRotatingLight light = Instantiate(rotatingLightPrefab, parent, false) as FxRotatingLight;
        light.LightRender.sprite = lightSprite;
        light.LightRender.color = spriteColor;
        return light;
    }

}
