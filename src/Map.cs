/*
 * Exposes the map's cell and tile containers and clears them, together with the map GUI children.
 */
using UnityEngine;

public class Map : MonoBehaviour
{
	[SerializeField]
	private Transform cells;

	[SerializeField]
	private Transform tiles;

	[SerializeField]
	private ShadowBehindTile shadowBehindTile;

	public Transform Cells
	{
		get { return cells; }
	}

	public Transform Tiles
	{
		get { return tiles; }
	}

	public ShadowBehindTile ShadowBehindTile
	{
		get { return shadowBehindTile; }
	}

	public void Clear()
	{
		// Destroy takes effect only at the end of the frame, so childCount stays fixed during the
		// loop and every child is reached by its index.
		for (int i = 0; i < cells.childCount; i++)
		{
			Destroy(cells.GetChild(i).gameObject);
		}

		for (int i = 0; i < tiles.childCount; i++)
		{
			Destroy(tiles.GetChild(i).gameObject);
		}

		for (int i = 0; i < MapController.Instance.MapGUI.childCount; i++)
		{
			Destroy(MapController.Instance.MapGUI.GetChild(i).gameObject);
		}
	}
}
