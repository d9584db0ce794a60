/*
 * A UI mesh effect that turns an Image's texture by 90 degrees. It rotates each vertex's first UV
 * set and scales it by the sprite's width-to-height ratio, read in OnEnable. rotateClockwise picks
 * the direction, and changing it through the property marks the vertices dirty so the mesh is
 * rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/RotateTiledImage", 18)]
public class RotateTiledImageEffect : BaseMeshEffect
{
	private Image image;
	
	[SerializeField] private bool rotateClockwise = true;
	private float aspectRatio = 1f;
	
	public bool RotateClockwise
	{
		get { return rotateClockwise; }
		set
		{
			rotateClockwise = value;
			graphic.SetVerticesDirty();
		}
	}
	
	protected override void Awake()
	{
		base.Awake();

		image = GetComponent<Image>();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();

		if (image != null)
		{
			Rect rect = image.sprite.rect;
			// Only the sprite's pixel rect sets the ratio. For example, a 200x100 sprite gives 2,
			// so UVs are scaled by (2, 0.5) before rotating.
			aspectRatio = rect.width / rect.height;
		}
	}
	
	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive())
			return;

		int count = vh.currentVertCount;
		if (count == 0)
			return;
		
		// Scale is applied before rotation in the TRS matrix. Stretching u by the ratio and v by
		// its inverse compensates for swapping the axes.
		Vector3 scale = new Vector3(aspectRatio, 1 / aspectRatio, 1);
		Quaternion rotation = Quaternion.Euler(0, 0, rotateClockwise ? 90 : -90);
		Matrix4x4 rotationMatrix = rotateClockwise
			? Matrix4x4.TRS(new Vector3(0, 0, 0), rotation, scale)
			: Matrix4x4.TRS(Vector3.zero, rotation, scale);
		
		UIVertex vertex = UIVertex.simpleVert;
		if (!rotateClockwise)
		{
			for (int i = 0; i < count; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);

				var uv = rotationMatrix.MultiplyPoint3x4(vertex.uv0);
				vertex.uv0 = uv;

				vh.SetUIVertex(vertex, i);
			}
		}
		else
		{
			vh.PopulateUIVertex(ref vertex, 1);
			// After a +90 degree turn, u becomes -v scaled, so most values go negative. Shifting
			// every u by this amount moves vertex 1's rotated u to 0. For example, if vertex 1 has
			// UV (0,1) and the ratio is 2, its rotated u is -0.5, so 0.5 is added to each u.
			var delta = -rotationMatrix.MultiplyPoint3x4(vertex.uv0)[0];

			for (int i = 0; i < count; i++)
			{
				vh.PopulateUIVertex(ref vertex, i);

				var uv = rotationMatrix.MultiplyPoint3x4(vertex.uv0);
				uv[0] += delta;
				vertex.uv0 = uv;

				vh.SetUIVertex(vertex, i);
			}
		}
	}
}
