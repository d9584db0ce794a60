/*
 * Drives the battle camera and the parallax background from a horizontal InverseScrollRect. Init
 * sizes the scroll content and its elastic zone from the mission size and the camera width. It
 * sets the canvas scale so one canvas unit equals one world unit, then plays a short intro pan
 * while scrolling is blocked. After that, each change in the content's x moves the camera, snapped
 * to an eighth-unit grid, and shifts the sky and the two forest layers by their factors.
 */
using System.Diagnostics.CodeAnalysis;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ScrollBattle : MonoBehaviour {
	public const int ContentLeftBorder = -382;
	public const int ContentRightBorderSmallMission = 384;
	private const int ContentRightBorderLargeMission = 720;
	private const int HalfElasticZoneWidthForLargeMission = 120;

	[SerializeField]
	private InverseScrollRect scrollRect;
	[SerializeField]
	private Canvas canvas;

	private Transform sky;
	private Transform farForest;
	private Transform forest;

	private Camera mainCamera;

	/// <summary>
	/// Pixels per world unit for an orthographic camera. Example: screen height 1080 and
	/// orthographic size 5 give 108.
	/// </summary>
	private float Zoom {
		get {
			return Screen.height / (2f * mainCamera.orthographicSize);
		}
	}

	/// <summary>
	/// Camera x when the content x is 0.
	/// </summary>
	private float leftmostCameraXAtRest;

	private float startCameraMoveDist;

	public bool IsBlocked {
		get {
			return !scrollRect.enabled;
		}
		set {
			scrollRect.enabled = !value;
		}
	}

	public float X {
		get {
			float x = scrollRect.content.anchoredPosition.x;
			return x;
		}
		set {
			// Inertia is stopped and the handler called explicitly, so the camera follows even
			// while the scroll rect is disabled during the intro.
			scrollRect.StopMovement();
			Vector2 anchoredPosition = scrollRect.content.anchoredPosition;
			anchoredPosition.x = value;
			scrollRect.content.anchoredPosition = anchoredPosition;
			OnScrollValueChanged(scrollRect.normalizedPosition);
		}
	}

	public int HalfElasticZoneSize { get; private set; }

	void OnEnable() {
		scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
	}

	void OnDisable() {
		// This removes every listener on the event, not only this class's handler.
		scrollRect.onValueChanged.RemoveAllListeners();
	}

	public void Init(bool isLargeMission, BackgroundManager backgroundManager, Camera camera) {
		sky = backgroundManager.Sky;
		farForest = backgroundManager.FarForest;
		forest = backgroundManager.Forest;
		mainCamera = camera;

		startCameraMoveDist = MissionMap.CameraOffset.x;

		int contentRightBorder = isLargeMission ? ContentRightBorderLargeMission : ContentRightBorderSmallMission;

		var cs = canvas.gameObject.GetComponent<CanvasScaler>();
		cs.scaleFactor = Zoom;

		// Example for a small mission: the borders span 384 - (-382) = 766. With a camera width of
		// 500, the content is 500 and the half zone is 133. For a large mission the span is 1102;
		// after removing 240 the content is 862, unless the camera is wider, say 900, in which
		// case the content is 900 and the half zone is 101.
		float contentSizeXBorders = contentRightBorder - ContentLeftBorder;
		float cameraWidth = mainCamera.pixelWidth / Zoom;
		float contentSizeX;
		if (isLargeMission) {
			contentSizeX = contentSizeXBorders - 2 * HalfElasticZoneWidthForLargeMission;
			if (contentSizeX < cameraWidth) {
				contentSizeX = cameraWidth;
				HalfElasticZoneSize = (int)((contentSizeXBorders - cameraWidth) / 2);
			}
			else {
				HalfElasticZoneSize = HalfElasticZoneWidthForLargeMission;
			}
		}
		else {
			contentSizeX = cameraWidth;
			HalfElasticZoneSize = (int)((contentSizeXBorders - cameraWidth) / 2);
		}

		scrollRect.content.SetSizeDeltaX(contentSizeX);
		scrollRect.elasticClampedZoneSize = new Vector2(HalfElasticZoneSize, 0);

		leftmostCameraXAtRest = ContentLeftBorder + HalfElasticZoneSize +
		                        cameraWidth / 2;

		// The pan starts at minus the smaller of the half zone and the camera offset, and tweens
		// to 0 over 2 seconds (instantly in PvP). Scrolling is re-enabled when it completes.
		IsBlocked = true;
		X = -Mathf.Min(HalfElasticZoneSize, startCameraMoveDist);
        DOTween.To(() => X, x => X = x, 0, GameController.Settings.Mode == GameController.Mode.PvP ? 0 : 2).OnComplete(() => IsBlocked = false);
	}

	public void Stop() {
		scrollRect.StopMovement();
	}

	[SuppressMessage("ReSharper", "PossibleLossOfFraction")]
	void OnScrollValueChanged(Vector2 normalizedPosition) {
		float normalizedScroll;
		// Despite its name, this holds the raw content x; the normalizedPosition argument is
		// unused.
		normalizedScroll = scrollRect.content.anchoredPosition.x;

		#region CAMERA
		Vector3 cameraLocalPosition = mainCamera.transform.localPosition;
		cameraLocalPosition.x = leftmostCameraXAtRest + normalizedScroll;

		//pixel-perfect shift, in render texture
		const int targetResolutionFactor = 8;
		// The x is rounded to the nearest 1/8 and then moved by 1/16 to the middle of that cell.
		// Example: 3.30 becomes round(26.4) = 26, giving 3.25 + 0.0625 = 3.3125.
		const float offset = 1f / (2 * targetResolutionFactor);
		cameraLocalPosition.x =
			Mathf.Round(cameraLocalPosition.x * targetResolutionFactor) /
            targetResolutionFactor +
			offset;

		mainCamera.transform.localPosition = cameraLocalPosition;
		#endregion

		#region BACKGROUND AND OBJECTS
		// Each layer moves by the content x times its factor: the sky by 1, the far forest by
		// 0.875 and the forest by 0.75. Smaller factors move less than the camera, which gives the
		// parallax.
		const float skyCoef = 1f;
		Vector3 skyLocalPosition = sky.transform.localPosition;
		skyLocalPosition.x =
            normalizedScroll * skyCoef;
		sky.transform.localPosition = skyLocalPosition;

		const float farForestCoef = 0.875f;
		Vector3 farForestLocalPosition =
			farForest.transform.localPosition;
		farForestLocalPosition.x =
            normalizedScroll * farForestCoef;
		farForest.transform.localPosition = farForestLocalPosition;

		const float forestCoef = 0.75f;
		Vector3 forestLocalPosition = forest.transform.localPosition;
		forestLocalPosition.x =
            normalizedScroll * forestCoef;
		forest.transform.localPosition = forestLocalPosition;
		#endregion
	}
}
