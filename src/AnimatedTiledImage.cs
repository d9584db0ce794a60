/*
 * Draws a border of four tiled-sprite child images (top, right, bottom, left) inside its own
 * RectTransform and scrolls the tiling each frame by writing one shader float per child.
 * CreateChildren removes every existing child, makes four fresh copies of the material, and builds
 * the strips in that fixed order, so child index, material index and offset index all match. Awake
 * rebuilds the image list from existing children when there are exactly four, and OnEnable gives
 * them new material copies when none exist. Update needs four images whose materials accept the
 * offset property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedTiledImage : MonoBehaviour
{
	private const int ChildCount = 4;

	[SerializeField]
	private Sprite sprite;

	[SerializeField]
	private Material material;

	[SerializeField]
	private int size;

	[SerializeField]
	private float rpm = 1f;

	private List<Material> copiedMaterials = new List<Material>();
	private List<Image> images = new List<Image>();
	/// <summary>
	/// Start offset per strip, in sprite widths, indexed in creation order: 0 top, 1 right, 2
	/// bottom, 3 left.
	/// </summary>
	private float[] offsets = new float[ChildCount];

	private int propertyId;

	private void Awake()
	{
		propertyId = Shader.PropertyToID("_UVOffsetX");
		Transform transform = this.transform;

		// With exactly four children the list is rebuilt from them in child order; with any other
		// count it is left as it is.
		if (transform.childCount == ChildCount)
		{
			images.Clear();
		}

		if (images.Count == 0 && transform.childCount == ChildCount)
		{
			for (int i = 0; i < ChildCount; i++)
			{
				images.Add(transform.GetChild(i).GetComponent<Image>());
			}
		}
	}

	public void CreateChildren()
	{
		RectTransform rect = (RectTransform)transform;
		for (int i = rect.childCount - 1; i >= 0; i--)
		{
			rect.GetChild(i).gameObject.DestroyUniversal();
		}

		images.Clear();

		// Copies must exist before the strips are built, because SetupChildRectTransform picks
		// copiedMaterials[images.Count] for each new strip.
		UpdateMaterials(material);
		CreateChildrenTop();
		CreateChildrenRight();
		CreateChildrenBottom();
		CreateChildrenLeft();
	}

	private void CreateChildrenTop()
	{
		GameObject go = new GameObject("Top", typeof(RectTransform));
		SetupChildRectTransform(go, new Vector2(0.5f, 1),
			new Vector2(0, 1), new Vector2(1, 1),
			new Vector2(size, 0),
			new Vector2(-size, 0),
			RectTransform.Axis.Vertical);
	}

	private void CreateChildrenRight()
	{
		GameObject go = new GameObject("Right", typeof(RectTransform));
		SetupChildRectTransform(go, new Vector2(1, 0.5f),
			new Vector2(1, 0), new Vector2(1, 1),
			new Vector2(0, size),
			new Vector2(0, -size),
			RectTransform.Axis.Horizontal);

		// Only the two side strips get this component, clockwise on the right and
		// counter-clockwise on the left.
		RotateTiledImageEffect effect = go.AddComponent<RotateTiledImageEffect>();
		effect.RotateClockwise = true;
	}

	private void CreateChildrenBottom()
	{
		GameObject go = new GameObject("Bottom", typeof(RectTransform));
		// The bottom strip reuses the top strip's pivot and is turned 180 degrees about z, so it
		// mirrors the top strip along the lower edge.
		go.transform.localRotation = Quaternion.Euler(0, 0, 180);

		SetupChildRectTransform(go, new Vector2(0.5f, 1),
			new Vector2(0, 0), new Vector2(1, 0),
			new Vector2(size, 0),
			new Vector2(-size, 0),
			RectTransform.Axis.Vertical);
	}

	private void CreateChildrenLeft()
	{
		GameObject go = new GameObject("Left", typeof(RectTransform));
		SetupChildRectTransform(go, new Vector2(0, 0.5f),
			new Vector2(0, 0), new Vector2(0, 1),
			new Vector2(0, size),
			new Vector2(0, -size),
			RectTransform.Axis.Horizontal);

		RotateTiledImageEffect effect = go.AddComponent<RotateTiledImageEffect>();
		effect.RotateClockwise = false;
	}

	private Image SetupChildRectTransform(GameObject go,
		Vector2 pivot,
		Vector2 anchorMin,
		Vector2 anchorMax,
		Vector2 offsetMin,
		Vector2 offsetMax,
		RectTransform.Axis axis)
	{
		RectTransform childRect = (RectTransform)go.transform;

		// Passing false keeps the local values that are set below instead of preserving world
		// position.
		childRect.SetParent(transform, false);

		Image childImage = childRect.gameObject.AddComponent<Image>();
		childImage.sprite = sprite;
		childImage.type = Image.Type.Tiled;
		childImage.raycastTarget = false;

		childRect.pivot = pivot;
		childRect.anchorMin = anchorMin;
		childRect.anchorMax = anchorMax;
		childRect.offsetMin = offsetMin;
		childRect.offsetMax = offsetMax;

		// The anchors and offsets stretch the strip along one edge, inset by size at both ends so
		// the strips do not overlap at the corners; this call then sets its thickness to size on
		// the other axis.
		childRect.SetSizeWithCurrentAnchors(axis, size);

		if (copiedMaterials.Count > 0)
		{
			// images.Count is the index of the strip being built, 0 for top through 3 for left, so
			// copiedMaterials needs four entries whenever it is not empty.
			childImage.material = copiedMaterials[images.Count];
		}

		images.Add(childImage);
		return childImage;
	}

	private void OnEnable()
	{
		// Only runs when no copies exist, and it needs images to already hold four entries, from
		// Awake or CreateChildren.
		if (copiedMaterials.Count == 0 && material != null)
		{
			UpdateMaterials(material);
			for (int i = 0; i < ChildCount; i++)
			{
				Image image = images[i];
				image.material = copiedMaterials[i];
			}
		}
	}

	private void OnDisable()
	{
		// In edit mode copies are freed on every disable; in play mode they are kept until
		// OnDestroy.
		if (!Application.isPlaying)
		{
			DestroyMaterials();
		}
	}

	private void OnDestroy()
	{
		DestroyMaterials();
	}

	private void UpdateMaterials(Material newMaterial)
	{
		DestroyMaterials();
		for (int i = 0; i < ChildCount; i++)
		{
			// Each strip gets its own copy so that SetFloat on one strip does not move the others.
			copiedMaterials.Add(new Material(newMaterial));
		}
	}

	private void DestroyMaterials()
	{
		foreach (Material material in copiedMaterials)
		{
			material.DestroyUniversal();
		}
		copiedMaterials.Clear();
	}

	private void Update()
	{
		if (images.Count == 0)
		{
			return;
		}

		RectTransform rect = (RectTransform)transform;

		// Sprite width is the unit for both axes. Example: rect 200x100, size 10, sprite width 20
		// gives horizontal 180/20 = 9 and vertical 80/20 = 4, so offsets are 0, 9, 13, 22, and the
		// pattern runs on unbroken around the perimeter.
		float spriteWidth = sprite.rect.width;
		float powTwoWidth = rect.rect.width - 2 * size;
		float powTwoHeight = rect.rect.height - 2 * size;
		float horizontalOffset = powTwoWidth / spriteWidth;
		float verticalOffset = powTwoHeight / spriteWidth;
		offsets[0] = 0;
		offsets[1] = horizontalOffset;
		offsets[2] = offsets[1] + verticalOffset;
		offsets[3] = offsets[2] + horizontalOffset;

		// Grows by rpm every 60 seconds; with rpm 1, after 30 s it is 0.5, which is subtracted
		// from every strip alike.
		float tangetialVelocity = (Time.time / 60) * rpm;
		for (int i = 0; i < ChildCount; i++)
		{
			Image image = images[i];
			image.material.SetFloat(propertyId, offsets[i] - tangetialVelocity);
		}
	}
}
