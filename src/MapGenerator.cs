using UnityEngine;

public class MapGenerator : MonoBehaviour
{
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
