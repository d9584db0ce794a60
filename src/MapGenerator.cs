using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
	/// <summary>
	/// Sets are numbered 1 to MAX_SETS_COUNT; every one of them has its files in Resources/Sets.
	/// </summary>
	public const int MAX_SETS_COUNT = SetManager.MaxSetCount;

	/// <summary>
	/// How many cells are opened or drawn between two progress reports.
	/// </summary>
	private const int CellsPerProgressStep = 20;

	[SerializeField]
	private CellViewer cellViewerPrefab;

	[SerializeField]
	private Material blackMaterial;

	[SerializeField]
	private Material preGreenMaterial;

	[SerializeField]
	private Material permanentlyBlockedMaterial; 

	private AssetBundleLoader<int, SpriteHolder> bundleLoader;
	private SpriteHolder tilesSpriteHolder;

	private DrawMapProgress progress = new DrawMapProgress();

	public SpriteHolder TilesSpriteHolder
	{
		get { return tilesSpriteHolder; }
	}

	void Awake()
	{
		bundleLoader = new AssetBundleLoader<int, SpriteHolder>("maptiles");
	}

	void OnDestroy()
	{
		bundleLoader.Dispose();
	}

	public void UnloadTilesAssetBundle()
	{
		bundleLoader.UnloadAll();
		// Cleared so nothing keeps using sprites from the unloaded bundle.
		tilesSpriteHolder = null;

		// Лишним не будет, потому что закачались разные ассеты для боя, пересели на карту и еще закачали ассеты тайлов.
		// Получается 3 набора ассетов, загрузили еще раз - потратили лишнюю память.
		Game.Instance.UnloadUnusedAssetsInNextFrame();
	}

	/// <summary>
	/// False while DrawMap runs; true once every cell of the set has its viewer.
	/// </summary>
	public bool AreAllTilesInitialized { get; private set; }

	/// <summary>
	/// Rebuilds the set's map from its tapped tiles (the collection has been cleared before), then
	/// puts a viewer under the map for each cell. Reports progress 0 to 1 as it goes.
	/// </summary>
	public IEnumerator<DrawMapProgress> DrawMap(CellCollection cells, int set)
	{
		AreAllTilesInitialized = false;
		yield return progress.SetProgress(0f, "Loading tiles");

		tilesSpriteHolder = LoadTilesSpriteHolder(set);

		cells.IsMapGenerating = true;
		cells.InitStartingCell();

		// Taps are replayed in their saved order, so each spread sees what the earlier ones left.
		List<CellCollection.TappedTileInfo> tappedTiles = cells.RawTappedTiles.ToList();
		for (int i = 0; i < tappedTiles.Count; i++)
		{
			cells.MakeCellCompleted(tappedTiles[i]);
			if (i % CellsPerProgressStep == CellsPerProgressStep - 1)
				yield return progress.SetProgress(0.5f * (i + 1) / tappedTiles.Count, "Opening tiles");
		}

		Transform parent = MapController.Instance.Map.Cells;
		List<Cell> allCells = cells.MainTiles.ToList();
		for (int i = 0; i < allCells.Count; i++)
		{
			Cell cell = allCells[i];
			CellViewer viewer = Instantiate(cellViewerPrefab, parent, false);
			Sprite sprite = tilesSpriteHolder != null ? tilesSpriteHolder[cell.TileId] : null;
			viewer.Init(cell, sprite, blackMaterial, preGreenMaterial, permanentlyBlockedMaterial);
			if (i % CellsPerProgressStep == CellsPerProgressStep - 1)
				yield return progress.SetProgress(0.5f + 0.5f * (i + 1) / allCells.Count, "Drawing tiles");
		}

		// Ending the generation shows every cell's final state and its shadows.
		cells.IsMapGenerating = false;
		AreAllTilesInitialized = true;

		yield return progress.SetProgress(1f, "Map ready");
	}

	/// <summary>
	/// The tile sprites come from the set's asset bundle; without it the tiles are drawn blank.
	/// </summary>
	private SpriteHolder LoadTilesSpriteHolder(int set)
	{
		try
		{
			return bundleLoader.LoadBundle(set);
		}
		catch (Exception e)
		{
			Debug.LogWarning("MapGenerator: no tile sprites for set " + set + ": " + e.Message);
			return null;
		}
	}

	public class DrawMapProgress
	{
		public float Progress { get; set; }
		public string Message { get; set; }

		/// <summary>
		/// Returns itself so a progress update can be set and passed on in one expression.
		/// </summary>
		public DrawMapProgress SetProgress(float progress, string message)
		{
			Progress = progress;
			Message = message;
			return this;
		}
	}

}
