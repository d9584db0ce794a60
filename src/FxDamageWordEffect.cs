/*
 * Pools sprite renderers that show a random word sprite. Spawn reuses a pooled renderer or
 * instantiates the prefab, places it as a child at a random offset, and runs the shared damage
 * text hide tween. When the tween finishes, the renderer is deactivated and pushed back onto the
 * stack. Init must run before Spawn, because it sets the prefab and the sprite list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;

public class FxDamageWordEffect : MonoBehaviour
{
	private Stack<SpriteRenderer> sprites = new Stack<SpriteRenderer>();
	private List<Sprite> spriteIds;
	private GameObject prefab;

	public void Init(SpriteHolder holder, GameObject prefab)
	{
		this.prefab = prefab;
		if (prefab.GetComponent<SpriteRenderer>() == null)
		{
			Debug.LogWarning("Trying to init fx damage word effect, but prefab haven`t sprite renderer");
			// Ensures GetFreeSpriteRenderer has a SpriteRenderer to instantiate from.
			prefab.AddComponent<SpriteRenderer>();
		}

		spriteIds = new List<Sprite>();

		for (int i = 0; i < holder.Count; i++)
		{
			spriteIds.Add(holder[i]);
		}
	}

	SpriteRenderer GetFreeSpriteRenderer()
	{
		SpriteRenderer ret;
		
		if (sprites.Count > 0)
		{
			ret = sprites.Pop();
			ret.gameObject.SetActive(true);
		}
		else
		{
			// New renderers are not parented here; Spawn parents every renderer it gets.
			ret = Instantiate(prefab.GetComponent<SpriteRenderer>());
		}
		
		return ret;
	}
	
	void ReturnSprite(SpriteRenderer s)
	{
		s.gameObject.SetActive(false);
		sprites.Push(s);
	}

	public void Spawn()
	{
		var sprite = GetFreeSpriteRenderer();
		sprite.sprite = spriteIds[Random.Range(0, spriteIds.Count)];
		sprite.transform.SetParent(transform, false);

		var shift = Vector3.zero;
		// Integer Random.Range excludes its upper bound, so x is -10 to 9 and y is 0 to 19.
		shift.x += Random.Range(-10, 10);
		shift.y += Random.Range(0, 20);
		sprite.transform.localPosition = shift;
		// Resets to opaque white, because a reused renderer was faded to alpha 0 by its previous
		// tween.
		sprite.color = Color.white;

		FxDamageText.GetHideTween(sprite.transform,
			() => sprite.color,
			c => sprite.color = c)
			.OnComplete(() => ReturnSprite(sprite));
	}
}
