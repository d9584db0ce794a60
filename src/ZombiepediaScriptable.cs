/*
 * Holds the sprites, flip animations, page and scrapers holder for a Zombiepedia menu bundle as
 * read-only properties, plus a helper that makes render textures.
 */
using UnityEngine;

public class ZombiepediaScriptable : CommonBundleScriptableMenu
{
    [SerializeField] private Sprite pageLeft;
    [SerializeField] private Sprite pageLeftShaded;

    [SerializeField] private ZombiepediaAnimation animationFlip;
    [SerializeField] private ZombiepediaAnimation animationFlipOut;

    [SerializeField] private ZombiepediaPage page;
    [SerializeField] private ZombiepediaScrapersHolder scrapersHolder;

    public Sprite Page_left => pageLeft;

    public Sprite Page_left_shaded => pageLeftShaded;

    public ZombiepediaAnimation AnimationFlip => animationFlip;

    public ZombiepediaAnimation AnimationFlipOut => animationFlipOut;

    public ZombiepediaPage Page => page;

    public ZombiepediaScrapersHolder ScrapersHolder => scrapersHolder;

    /// <summary>
    /// By default builds a 194×256 ARGB32 texture with a 24-bit depth buffer, using the given name.
    /// Point filtering keeps pixels sharp when the texture is scaled.
    /// </summary>
    public static RenderTexture MakeTexture(string name, int width = 194, int height = 256)
    {
        var t = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        t.filterMode = FilterMode.Point;
        t.anisoLevel = 1;
        t.name = name;

        return t;
    }
}
