/*
 * Editor-time preview Graphic. OnEnable initializes the animation at 194×256 without flipping.
 * Update clamps overrideK to 0..1, reposes the page only when the value changes, and marks the
 * mesh dirty every frame. The mesh is built in debug mode, so populating it does not repose.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ZombiepediaPageEditorDebug : Graphic
{
	[SerializeField]
	private ZombiepediaAnimation gr;

	[SerializeField]
	private Sprite image;

	[SerializeField]
	private float overrideK;

	private float lastOverrideK;

	public override Texture mainTexture
	{
		get
		{
			return image.texture;
		}
	}

	protected override void OnEnable()
	{
		gr.Init(194, 256, false);
		base.OnEnable();
	}

	private void Update()
	{
		if (lastOverrideK != overrideK)
		{
			overrideK = Mathf.Clamp(overrideK, 0f, 1f);
			lastOverrideK = overrideK;
			gr.SetPageRotatingValue(overrideK);
		}
		SetAllDirty();
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		gr.UpdateVerticies(vh, 0f, true);
	}
}
