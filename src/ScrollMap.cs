/*
 * Map scroller built on an InverseScrollRect. The content size comes from the tile map borders
 * scaled by the zoom, plus margins. The camera's local position is cameraStartPosition plus the
 * content position divided by the zoom, snapped to an eighth-unit grid. Init requires a loaded
 * config; it centers the start position on the map, sets the elastic zone and jumps to the last
 * played mission. ReqireScrollZoneUpdate resizes the content after the map borders change,
 * offsetting both the content and the start position so the camera stays put. A pointer down while
 * moving slowly arms a tap, any drag disarms it, and pointer up raises Tapped.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class ScrollMap : InverseScrollRect, IPointerDownHandler, IPointerUpHandler {
	private const int PreferredElasticZoneSize = 300;

	[SerializeField, FormerlySerializedAs("_mainCamera")]
	private Camera mainCamera;
	private float downmostCameraY;
	private bool willFireTappedOnPointerUp;
	/// <summary>
	/// Camera position, in map real coordinates, when the content's anchoredPosition is zero.
	/// </summary>
	private Vector2 cameraStartPosition; // Start camera position in RealCordinates

	protected Camera MainCamera { get { return this.mainCamera; } }
	protected float Zoom { get { return this.GetZoom(); } }

	public event Action<Vector2> Tapped = delegate { };

	/// <summary>
	/// Borders from the previous resize, compared against the new ones in GetResizeDirection.
	/// </summary>
	private Vector2 lastScrollHorizontalBorder = Vector2.zero;
	private Vector2 lastScrollVerticalBorder = Vector2.zero;

	protected override void Awake() {
		base.Awake();
		this.gameObject.AddComponent<InverseScrollRectWatchDog>();
	}

	protected virtual float GetZoom() {
		return MapController.Instance.ScaleFactor;
	}

	protected override void OnEnable() {
		base.OnEnable();
		this.onValueChanged.AddListener(this.OnScrollValueChanged);
	}

	protected override void OnDisable() {
		// Inertia is stopped before every listener on onValueChanged is removed.
		this.Stop();
		this.onValueChanged.RemoveAllListeners();
		base.OnDisable();
	}

	protected override void Start() {
		base.Start();
	}

	public virtual void Init() {
		if (ConfigAndDateLoader.Instance.IsConfigLoaded == false) {
			throw new System.InvalidOperationException("ScrollMap: config not loaded");
		}

		this.gameObject.SetActive(true);

		Vector2 horizontalMapBorders = TilesStorage.Instance.GetMapHorizontalBorders();
		Vector2 verticalMapBorders = TilesStorage.Instance.GetMapVerticalBorders();

		// The first sizing passes false, so no position compensation is applied.
		this.IncreaseScrollZone(horizontalMapBorders, verticalMapBorders, false);

		Vector2 renderMapCenter = this.GetMapCenter(horizontalMapBorders, verticalMapBorders);
		this.cameraStartPosition = renderMapCenter;

		// первая обозначенная расстояние в экранных точках, дальше которого
		// контент будет перемещаться за пальцем с замедлением
		this.elasticClampedZoneSize = Vector2.one * ScrollMap.PreferredElasticZoneSize * this.Zoom;

		this.ReplaceCameraToLastPlayedMission();
	}

	public void ReqireScrollZoneUpdate() {
		Vector2 horizontalMapBorders = TilesStorage.Instance.GetMapHorizontalBorders();
		Vector2 verticalMapBorders = TilesStorage.Instance.GetMapVerticalBorders();

		this.IncreaseScrollZone(horizontalMapBorders, verticalMapBorders, true);
	}

	/// <summary>
	/// Увеличивает скроллзону в враничной области карты для того, чтобы экран
	/// не двигался во время гарантированного открытия уровня
	/// </summary>
	void IncreaseScrollZone(Vector2 horizontalMapBorders, Vector2 verticalMapBorders, bool savePosition) {
		Vector2 mapSize = this.GetMapSize(horizontalMapBorders, verticalMapBorders);
		// Example: a map of 1000 by 600 points on a 1920 by 1080 screen gives 1000 + 160 + 960 by
		// 600 + 80 + 540, that is 2120 by 1220.
		Vector2 newContentSize = new Vector2(
			mapSize.x + 160 + Screen.width / 2,
			mapSize.y + 80 + Screen.height / 2);

		// Half of the size change on each axis becomes the shift applied below.
		Vector2 contentSizeIncrease = (newContentSize - this.content.sizeDelta) / 2;
		this.content.sizeDelta = newContentSize;

		if (savePosition) {
			int horMapResizeDir = this.GetResizeDirection(this.lastScrollHorizontalBorder, horizontalMapBorders);
			int verMapResizeDir = this.GetResizeDirection(this.lastScrollVerticalBorder, verticalMapBorders);

			float horizontalShiftDiff = horMapResizeDir * contentSizeIncrease.x;
			float verticalShiftDiff = verMapResizeDir * contentSizeIncrease.y;

			// Content moves by the shift while the start position moves back by the shift over the
			// zoom. Their sum, the camera position, stays the same. Example: 200 points wider with
			// direction 1 moves content x by +100 and start x by -100 / zoom.
			this.content.anchoredPosition += new Vector2(horizontalShiftDiff, verticalShiftDiff);
			this.cameraStartPosition -= new Vector2(horizontalShiftDiff, verticalShiftDiff) / this.Zoom;
		}

		this.lastScrollHorizontalBorder = horizontalMapBorders;
		this.lastScrollVerticalBorder = verticalMapBorders;
	}

	/// <summary>
	/// Each border pair stores the lower bound in x and the upper bound in y. It returns 1 when
	/// only the lower bound fell and -1 when only the upper bound rose. Any other change, including
	/// one where both bounds moved, returns 0.
	/// </summary>
	private int GetResizeDirection(Vector2 previous, Vector2 current) {
		if (previous.x > current.x && previous.y == current.y) { // right map border decrease
			return 1;
		}
		else if (previous.x == current.x && previous.y < current.y) { // down map border decrease
			return -1;
		}
		else {
			return 0;
		}
	}

	/// <summary>
	/// Size is in screen points because it is multiplied by the zoom, while GetMapCenter stays in
	/// real coordinates.
	/// </summary>
	private Vector2 GetMapSize(Vector2 horizontalMapBorders, Vector2 verticalMapBorders) {
		return new Vector2(
			horizontalMapBorders.y - horizontalMapBorders.x,
			verticalMapBorders.y - verticalMapBorders.x) * this.Zoom;
	}

	private Vector2 GetMapCenter(Vector2 horizontalMapBorders, Vector2 verticalMapBorders) {
		return new Vector2(
			(horizontalMapBorders.y + horizontalMapBorders.x) / 2,
			(verticalMapBorders.y + verticalMapBorders.x) / 2);
	}

	/// <summary>
	/// Falls back to the starting tile when the last mission has no cell.
	/// </summary>
	void ReplaceCameraToLastPlayedMission() {
		int lastMissionId = MissionsStorage.Instance.LastPlayedMissionId;
		Cell cell = TilesStorage.Instance.CellCollection.GetCellByMission(lastMissionId);
		Vector2 cameraContentCenterCoords = cell != null ? cell.Coord : TilesStorage.Instance.CellCollection.StartingTile;

		Vector2 marjObjectRealCoords = TileUtils.Map2RealCoords(cameraContentCenterCoords);
		Vector2 diffRealCoords = this.cameraStartPosition - marjObjectRealCoords;
		// Following the arithmetic through, the camera ends 40 real units above the target cell in
		// y.
		diffRealCoords.y -= 40;

		this.content.anchoredPosition = Vector2.zero;
		this.content.anchoredPosition -= diffRealCoords * this.Zoom;
		// Called directly so the camera moves now instead of waiting for a scroll event.
		this.OnScrollValueChanged(this.normalizedPosition);
	}

	public void Stop() {
		this.StopMovement();
	}

	protected virtual void OnScrollValueChanged(Vector2 normalizedPosition) {
		Vector2 realScrollPos = this.content.anchoredPosition / this.Zoom;

		const int targetResolutionFactor = 8;
		const float offset = 1f / (2 * targetResolutionFactor);

		// Same snapping as the battle scroll: round to 1/8, then add 1/16. The camera's z is kept.
		realScrollPos.x = Mathf.Round(realScrollPos.x * targetResolutionFactor) /
		                  targetResolutionFactor + offset;
		realScrollPos.y = Mathf.Round(realScrollPos.y * targetResolutionFactor) /
		                  targetResolutionFactor + offset;

		this.mainCamera.transform.localPosition = new Vector3(
			this.cameraStartPosition.x + realScrollPos.x,
			this.cameraStartPosition.y + realScrollPos.y,
			this.mainCamera.transform.localPosition.z);
	}

	public void OnPointerDown(PointerEventData eventData) {
		// Only vertical velocity is checked, against 150 scaled by the zoom. A press that stops a
		// fast fling does not count as a tap.
		if (Math.Abs(this.velocity.y) < 150 * this.Zoom) {
			this.willFireTappedOnPointerUp = true;
		}
	}

	public void OnPointerUp(PointerEventData eventData) {
		if (this.willFireTappedOnPointerUp) {
			this.Tapped(eventData.position);
		}
	}

	public override void OnDrag(PointerEventData eventData) {
		// Any drag disarms the pending tap.
		this.willFireTappedOnPointerUp = false;
		base.OnDrag(eventData);
	}
}
