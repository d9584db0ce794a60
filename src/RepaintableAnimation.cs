/*
 * Plays a frame-by-frame sprite animation on a SpriteRenderer, either from a SpriteHolder's own
 * sprites or from recoloured copies of them. Init builds the sprite collection, and CommonUpdate,
 * driven by Update or FixedUpdate according to updateType, accumulates time and advances one frame
 * per frameSeconds. Along the way it raises LastFrameReached, raises OnAnimationEvent on the
 * listed frames, and wraps or clamps at the end. Recoloured textures are destroyed whenever Init
 * replaces the collection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RepaintableAnimation : MonoBehaviour {
	[Serializable]
	public class ColorPair {
		[SerializeField]
		private Color32 colorFrom;
		[SerializeField]
		private Color32 colorTo;

		public Color32 ColorFrom {
			get {
				return colorFrom;
			}
		}

		public Color32 ColorTo {
			get {
				return colorTo;
			}
		}

		/// <summary>
		/// A pair whose ColorFrom equals an earlier pair's in all four channels is ignored, so the
		/// first such mapping wins.
		/// </summary>
		public static Dictionary<Color32, Color32> ConvertToDictionary(List<ColorPair> list) {
			Dictionary<Color32, Color32> dictionary = new Dictionary<Color32, Color32>();
			foreach (ColorPair item in list) {
				if (!dictionary.ContainsKey(item.ColorFrom)) {
					dictionary.Add(item.ColorFrom, item.ColorTo);
				}
			}
			return dictionary;
		}
	}

	/// <summary>
	/// Wraps the holder's sprites without creating new ones, so Clear has nothing to destroy.
	/// </summary>
	private class SpritesCollectionHolder : ISpriteCollection {
		private SpriteHolder spritesOriginal;

		public int Count {
			get {
				return spritesOriginal.Count;
			}
		}

		public SpritesCollectionHolder(SpriteHolder spritesOriginal) {
			this.spritesOriginal = spritesOriginal;
		}

		public void Clear() {
		}

		public Sprite GetSprite(int index) {
			return spritesOriginal[index];
		}
	}

	private class RepaintedSpritesCollection : ISpriteCollection {
		private Sprite[] spritesRepainted;

		public int Count {
			get {
				return spritesRepainted.Length;
			}
		}

		/// <summary>
		/// Creates one new texture and sprite per source frame, each pivoted at its centre. Frames
		/// that cannot be read become null entries.
		/// </summary>
		public RepaintedSpritesCollection(SpriteHolder spritesOriginal, List<ColorPair> colors) {
			Dictionary<Color32, Color32> repaintColors = ColorPair.ConvertToDictionary(colors);
			spritesRepainted = new Sprite[spritesOriginal.Count];
			for (int i = 0; i < spritesOriginal.Count; i++) {
				spritesRepainted[i] = Repaint(repaintColors, spritesOriginal[i], new Vector2(0.5f, 0.5f));
			}
		}

		public Sprite GetSprite(int index) {
			return spritesRepainted[index];
		}

		/// <summary>
		/// Destroys every texture and sprite this collection created, skipping null entries, and
		/// then asks Game to unload unused assets on the next frame.
		/// </summary>
		public void Clear() {
			if (spritesRepainted != null) {
				Sprite[] array = spritesRepainted;
				foreach (Sprite sprite in array) {
					if (sprite == null) {
						continue;
					}
					UnityEngine.Object.Destroy(sprite.texture);
					UnityEngine.Object.Destroy(sprite);
				}
				Game.Instance.UnloadUnusedAssetsInNextFrame();
			}
		}
	}

	private interface ISpriteCollection {
		int Count {
			get;
		}

		Sprite GetSprite(int index);

		void Clear();
	}

	public enum UpdateType {
		deltaTime,
		fixedDeltaTime
	}

	[SerializeField]
	private float frameSeconds = 1f;

	[SerializeField]
	private UpdateType updateType = UpdateType.fixedDeltaTime;

	[SerializeField]
	private SpriteHolder original;

	[SerializeField]
	private List<ColorPair> colors;

	[SerializeField]
	private SpriteRenderer spriteRenderer;

	[SerializeField]
	private bool loop;

	[SerializeField]
	private List<int> onFrameEvents;

	[SerializeField]
	private bool useOriginalSprites;

	private bool playing;

	private int frame;

	private bool lastFrameReached;

	private float deltaTime;

	private ISpriteCollection spritesCollection;

	public bool Playing {
		get {
			return playing;
		}
		set {
			playing = value;
		}
	}

	public bool Ended {
		get {
			// Reports true when a non-looping animation is on its last frame; with 5 frames, that
			// means frame 4 or later. An empty collection also counts as ended.
			if (!loop && !(frame < spritesCollection.Count - 1)) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Compares RGB only and keeps the source pixel's alpha, so semi-transparent pixels of a listed
	/// colour are recoloured too. Pixels that match no pair are returned unchanged.
	/// </summary>
	private static Color32 ReplaceColor(Color32 check, Dictionary<Color32, Color32> repaintColors) {
		foreach (KeyValuePair<Color32, Color32> repaintColor in repaintColors) {
			Color32 key = repaintColor.Key;
			Color32 value = repaintColor.Value;
			if (check.r == key.r && check.g == key.g && check.b == key.b) {
				return new Color32(value.r, value.g, value.b, check.a);
			}
		}
		return check;
	}

	public static Sprite Repaint(Dictionary<Color32, Color32> repaintColors, Sprite originalSprite, Vector2 pivot) {
		try {
			// Reading one pixel throws if the texture is not readable. That case becomes a warning
			// and a null sprite.
			originalSprite.texture.GetPixel(0, 0);
		} catch (UnityException) {
			Debug.LogWarning("Repaintable animation: sprite is not readable");
			return null;
		}
		Rect rect = originalSprite.rect;
		int num = Mathf.RoundToInt(rect.x);
		int num2 = Mathf.RoundToInt(rect.y);
		int num3 = Mathf.RoundToInt(rect.width);
		int num4 = Mathf.RoundToInt(rect.height);
		Texture2D texture2D = new Texture2D(num3, num4, TextureFormat.RGBA32, false);
		texture2D.filterMode = FilterMode.Point;
		// Copies only the sprite's rectangle, so an atlas frame becomes a texture of its own size.
		// The new sprite covers the whole texture and keeps the source's pixels per unit.
		Color[] pixels = originalSprite.texture.GetPixels(num, num2, num3, num4);
		for (int i = 0; i < pixels.Length; i++) {
			pixels[i] = ReplaceColor(pixels[i], repaintColors);
		}
		texture2D.SetPixels(pixels);
		texture2D.Apply();
		Sprite sprite = Sprite.Create(texture2D, new Rect(0f, 0f, num3, num4), pivot, originalSprite.pixelsPerUnit);
		return sprite;
	}

	public event Action<RepaintableAnimation> OnAnimationEvent = delegate {
	};

	public event Action LastFrameReached = delegate {
	};

	private void Awake() {
		if (original != null) {
			Init(original);
		}
	}

	/// <summary>
	/// Stops playback, clears the previous collection, builds a new one, and shows frame 0 if there
	/// is one. The colors list is only used when useOriginalSprites is off.
	/// </summary>
	public void Init(SpriteHolder spritesOriginal) {
		Playing = false;
		frame = 0;
		lastFrameReached = false;
		deltaTime = 0f;
		spriteRenderer.sprite = null;
		if (spritesCollection != null) {
			spritesCollection.Clear();
			spritesCollection = null;
		}
		if (useOriginalSprites) {
			spritesCollection = new SpritesCollectionHolder(spritesOriginal);
		} else {
			spritesCollection = new RepaintedSpritesCollection(spritesOriginal, colors);
		}
		if (spritesCollection.Count > 0) {
			spriteRenderer.sprite = spritesCollection.GetSprite(0);
		}
	}

	public void Reset() {
		Playing = false;
		frame = 0;
		lastFrameReached = false;
		deltaTime = 0f;
		if (spritesCollection.Count > 0) {
			spriteRenderer.sprite = spritesCollection.GetSprite(0);
		}
	}

	/// <summary>
	/// Unlike Reset, this does not set the sprite directly; frame 0 is shown on the next update.
	/// </summary>
	public void Restart() {
		Playing = true;
		frame = 0;
		lastFrameReached = false;
		deltaTime = 0f;
	}

	/// <summary>
	/// Example with frameSeconds 0.1, 4 frames, loop off and 0.25 s elapsed: two steps reach frame
	/// 2 with 0.05 s carried over. Reaching frame 3 then fires LastFrameReached, and later steps
	/// stay clamped at 3.
	/// </summary>
	private void CommonUpdate(float time) {
		if (!Playing || spritesCollection == null || spritesCollection.Count == 0) {
			return;
		}
		deltaTime += time;
		if (frameSeconds <= 0f) {
			Debug.LogWarning("Incorrect frame seconds! " + frameSeconds, this);
			// A non-positive interval would keep the while loop below from ending, so it is reset
			// to one second.
			frameSeconds = 1f;
		}
		while (deltaTime >= frameSeconds) {
			deltaTime -= frameSeconds;
			frame++;
			// Fires only once between calls to Init, Reset or Restart, even when looping.
			if (!lastFrameReached && frame >= spritesCollection.Count - 1) {
				lastFrameReached = true;
				this.LastFrameReached();
			}
			// In loop mode the frame is wrapped before the lookup, so listing frame 0 fires the
			// event on every wrap.
			if (onFrameEvents.Contains(loop ? frame % spritesCollection.Count : frame)) {
				this.OnAnimationEvent(this);
			}
			if (loop) {
				frame %= spritesCollection.Count;
			} else if (frame >= spritesCollection.Count) {
				frame = spritesCollection.Count - 1;
			}
		}
		spriteRenderer.sprite = spritesCollection.GetSprite(frame);
	}

	/// <summary>
	/// Only one of FixedUpdate and Update advances the animation, as chosen by updateType.
	/// </summary>
	private void FixedUpdate() {
		if (updateType == UpdateType.fixedDeltaTime) {
			CommonUpdate(Time.fixedDeltaTime);
		}
	}

	private void Update() {
		if (updateType == UpdateType.deltaTime) {
			CommonUpdate(Time.deltaTime);
		}
	}
}
