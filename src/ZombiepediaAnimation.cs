/*
 * Builds the mesh of a page-turn from twelve points: ten serialized, and v0/v7 fixed at the
 * bottom-left and top-left. SetPageRotatingValue poses the Animator's "PageAnimation" state at a
 * normalized time and stops it there. Init poses it at time 1 and snapshots all points as texture
 * coordinates. UpdateVerticies then poses it again and emits two triangles and four quads from the
 * current point values, scaled by width and height. FlipX mirrors x and reverses the winding
 * order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ZombiepediaAnimation : MonoBehaviour
{
	[SerializeField]
	private Vector2 v1;

	[SerializeField]
	private Vector2 v2;

	[SerializeField]
	private Vector2 v3;

	[SerializeField]
	private Vector2 v4;

	[SerializeField]
	private Vector2 v5;

	[SerializeField]
	private Vector2 v6;

	[SerializeField]
	private Vector2 v8;

	[SerializeField]
	private Vector2 v9;

	[SerializeField]
	private Vector2 v10;

	[SerializeField]
	private Vector2 v11;

	private Vector2 v0 = new Vector2(0f, 0f);

	private Vector2 v7 = new Vector2(0f, 1f);

	private Animator animator;

	private int width;

	private int height;

	private Dictionary<int, Vector2> uv;

	private Color color;

	private bool flipX;

	public void Init(int width, int height, bool flipX)
	{
		animator = GetComponent<Animator>();
		this.width = width;
		this.height = height;
		color = Color.white;
		this.flipX = flipX;
		// The end pose is applied before SaveUV, so the texture coordinates come from that pose.
		SetPageRotatingValue(1f);
		SaveUV();
	}

	private void SaveUV()
	{
		uv = new Dictionary<int, Vector2>();
		PushUV(0, v0);
		PushUV(1, v1);
		PushUV(2, v2);
		PushUV(3, v3);
		PushUV(4, v4);
		PushUV(5, v5);
		PushUV(6, v6);
		PushUV(7, v7);
		PushUV(8, v8);
		PushUV(9, v9);
		PushUV(10, v10);
		PushUV(11, v11);
	}

	private void PushUV(int textureIndex, Vector2 pos)
	{
		// When flipped, x becomes its mirror, so 0.2 maps to 0.8.
		float x = ((!flipX) ? pos.x : (1f - pos.x));
		uv[textureIndex] = new Vector2(x, pos.y);
	}

	private UIVertex GetVertex(int textureIndex, Vector2 pos)
	{
		UIVertex simpleVert = UIVertex.simpleVert;
		float x = ((!flipX) ? pos.x : (1f - pos.x));
		// With a width of 194 and a height of 256, the point (0.5, 1) becomes (97, 256).
		simpleVert.position = new Vector2(x * (float)width, pos.y * (float)height);
		simpleVert.uv0 = uv[textureIndex];
		simpleVert.color = color;
		return simpleVert;
	}

	public void SetPageRotatingValue(float rotating)
	{
		// Speed 0 freezes the clip, and Update(0) applies the pose immediately.
		animator.speed = 0f;
		animator.Play("PageAnimation", 0, rotating);
		animator.Update(0f);
	}

	public void SetFade(float fade, Color fadeColor)
	{
		// Fade 0 gives white and fade 1 gives fadeColor; for example, r = 0.4 with fade 0.5 gives
		// 1 - 0.6 × 0.5 = 0.7.
		color = new Color(1f - (1f - fadeColor.r) * fade, 1f - (1f - fadeColor.g) * fade, 1f - (1f - fadeColor.b) * fade);
	}

	public void UpdateVerticies(VertexHelper vh, float k, bool debug = false)
	{
		// Debug callers keep whatever pose was last set instead of reposing.
		if (!debug)
		{
			SetPageRotatingValue(k);
		}
		AddTriangle(2, v2, 4, v4, 3, v3);
		AddTriangle(0, v0, 7, v7, 6, v6);
		AddQuad(9, v9, 10, v10, 4, v4, 2, v2);
		AddQuad(1, v1, 5, v5, 10, v10, 9, v9);
		AddQuad(8, v8, 11, v11, 5, v5, 1, v1);
		AddQuad(0, v0, 6, v6, 11, v11, 8, v8);
		vh.Clear();
		vh.AddUIVertexTriangleStream(vertices);
		vertices.Clear();
	}

	private void AddTriangle(int textureIndex0, Vector2 pos0, int textureIndex1, Vector2 pos1, int textureIndex2, Vector2 pos2)
	{
		vertices.Add(GetVertex(textureIndex0, pos0));
		// Swapping the last two vertices keeps the winding consistent after the x mirror.
		if (!flipX)
		{
			vertices.Add(GetVertex(textureIndex1, pos1));
			vertices.Add(GetVertex(textureIndex2, pos2));
		}
		else
		{
			vertices.Add(GetVertex(textureIndex2, pos2));
			vertices.Add(GetVertex(textureIndex1, pos1));
		}
	}

	/// <summary>
	/// Split into the triangles (0, 1, 2) and (0, 2, 3), each reordered under flipX like
	/// AddTriangle.
	/// </summary>
	private void AddQuad(int textureIndex0, Vector2 pos0, int textureIndex1, Vector2 pos1, int textureIndex2, Vector2 pos2, int textureIndex3, Vector2 pos3)
	{
		UIVertex vertex = GetVertex(textureIndex0, pos0);
		UIVertex vertex2 = GetVertex(textureIndex1, pos1);
		UIVertex vertex3 = GetVertex(textureIndex2, pos2);
		UIVertex vertex4 = GetVertex(textureIndex3, pos3);
		vertices.Add(vertex);
		if (!flipX)
		{
			vertices.Add(vertex2);
			vertices.Add(vertex3);
		}
		else
		{
			vertices.Add(vertex3);
			vertices.Add(vertex2);
		}
		vertices.Add(vertex);
		if (!flipX)
		{
			vertices.Add(vertex3);
			vertices.Add(vertex4);
		}
		else
		{
			vertices.Add(vertex4);
			vertices.Add(vertex3);
		}
	}

	/// <summary>
	/// Static buffer shared by all instances; it is filled and then cleared within each
	/// UpdateVerticies call.
	/// </summary>
	private static List<UIVertex> vertices = new List<UIVertex>();
}
