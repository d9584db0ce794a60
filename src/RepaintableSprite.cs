/*
 * Swaps two colors of a sprite at runtime and shows the recolored copy in the SpriteRenderer.
 * Repaint always reads its pixels from originalSprite, so repeated calls do not build on each
 * other. The texture and sprite of the previous copy are destroyed before each repaint and when
 * this component is destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RepaintableSprite : MonoBehaviour
{
  [SerializeField]
  private Sprite originalSprite = null;

  private SpriteRenderer spriteRenderer;
  
  private Sprite cloneSprite;

  public Sprite OriginalSprite { get { return originalSprite; } }

  public SpriteRenderer Renderer { get { return spriteRenderer; } }

  void Awake()
  {
    spriteRenderer = GetComponent<SpriteRenderer>();
    // The renderer may start empty or already showing originalSprite, and any other sprite throws.
    if (spriteRenderer.sprite != null && spriteRenderer.sprite != originalSprite)
    {
      throw new UnityException(string.Format("Sprites do not match set={0} original={1}", spriteRenderer.sprite, originalSprite));
    }
    if (originalSprite == null)
    {
      throw new UnityException("originalSprite has not been set");
    }
    spriteRenderer.sprite = originalSprite;
  }

  void OnDestroy()
  {
    DestroyCloneSprite();
  }


  void DestroyCloneSprite()
  {
    if (cloneSprite != null)
    {
      Destroy(cloneSprite.texture);
      Destroy(cloneSprite);
      cloneSprite = null;
    }
  }


  public void Repaint(Color32 color1In, Color32 color2In, Color32 color1Out, Color32 color2Out)
  {
    try
    {
      // GetPixel throws UnityException when the texture is not readable, so this probe stops the
      // method before it destroys or creates anything.
      originalSprite.texture.GetPixel(0, 0);
    }
    catch (UnityException)
    {
      Debug.LogWarning("Sprite is not readable", this);
      return;
    }

    DestroyCloneSprite();

    Rect spriteRect = originalSprite.rect;
    // The sprite may be a region of a larger texture, so only its rect, rounded to whole pixels,
    // is copied.
    int xStart = Mathf.RoundToInt(spriteRect.x);
    int yStart = Mathf.RoundToInt(spriteRect.y);
    int width = Mathf.RoundToInt(spriteRect.width);
    int height = Mathf.RoundToInt(spriteRect.height);
    var texture = new Texture2D(width, height, TextureFormat.ARGB32, false)
    {
      filterMode = FilterMode.Point,
    };

    var spritePixels = originalSprite.texture.GetPixels(xStart, yStart, width, height);
    for (int i = 0, count = spritePixels.Length; i < count; i++)
    {
      Color c = spritePixels[i];
      // color1In is tested first, so if both input colors are equal, matching pixels always get
      // color1Out.
      if (c == color1In)
      {
        spritePixels[i] = color1Out;
      }
      else if (c == color2In)
      {
        spritePixels[i] = color2Out;
      }
    }

    texture.SetPixels(spritePixels);
    texture.Apply();

    // The pivot is converted from pixels to the fraction Sprite.Create expects: a pivot of (16, 8)
    // in a 32 by 16 rect becomes (0.5, 0.5).
    var newSprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(originalSprite.pivot.x / spriteRect.width, originalSprite.pivot.y / spriteRect.height), originalSprite.pixelsPerUnit);

    cloneSprite = newSprite;

    spriteRenderer.sprite = newSprite;
  }
}
