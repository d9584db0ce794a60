/*
 * Plays the map-entry transition. StartEffect starts two tracks: a coroutine that grows and fades
 * the mask image, and a tween that zooms the camera back to the map's scale while a black overlay
 * fades out. Each track calls Kill when it ends. The second call runs onComplete and destroys the
 * object. A high frame rate is held for the whole life of the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingMapEffect : MonoBehaviour
{
	[SerializeField] private float scale;
	[SerializeField] private float delay;
	[SerializeField] private float scaleDuration;
	[SerializeField] private float maskFadeDelay;
	[SerializeField] private float maskFadeDuration;
	[SerializeField] private float cameraDelta;
	[SerializeField] private float cameraScaleTime;
	[SerializeField] private float cameraDelay;
	[SerializeField] private float fadeTime;
	[SerializeField] private RawImage blackFade;
	private Image mask;

	private int coroutinesFinished;
	private Camera mainCamera;
	private float currentCameraScale;
	private float initialCameraScale;

	private float CameraScale
	{
		get { return currentCameraScale; }
		set
		{
			// Zero or negative scales are ignored, which also avoids dividing by zero.
			if (value <= 0)
				return;

			currentCameraScale = value;
			// Sets the orthographic size to half the screen height over the scale. For example, a
			// 1080-pixel screen at scale 2 gives 270.
			mainCamera.orthographicSize = Screen.height/(2*value);
		}
	}

	private void Awake()
	{
		mask = GetComponent<Image>();
		FpsManager.Instance.PushHighFps(GetType().Name);
	}

	private void OnDestroy()
	{
		FpsManager.Instance.PopFps(GetType().Name);
	}

	public void StartEffect(Camera camera, Action onComplete)
	{
		gameObject.SetActive(true);
		// The camera must be set before the coroutine starts, because the coroutine reads it
		// before its first yield. The CameraScale setter below also uses it.
		mainCamera = camera;
		StartCoroutine(CoScaleImage(onComplete));
		initialCameraScale = MapController.Instance.ScaleFactor;
		// The camera starts zoomed out by cameraDelta. For example, a scale of 1 with a delta of
		// 0.1 starts at 0.9, and the tween then eases back to 1.
		CameraScale = initialCameraScale - initialCameraScale * cameraDelta;
		DOTween.To(() => CameraScale, x => CameraScale = x, initialCameraScale, cameraScaleTime)
			.OnComplete(() => Kill(onComplete))
			.SetEase(Ease.InCirc)
			.SetDelay(cameraDelay)
			.Play();
		blackFade.DOFade(0f, fadeTime).SetEase(Ease.Linear);
	}

	private IEnumerator CoScaleImage(Action onComplete)
	{
		RectTransform rectTransform = (RectTransform) mask.transform;

		// At map scale 1, if the camera is larger than the mask in either direction, the mask is
		// scaled by the smaller of the two ratios. For example, a 1920x1080 camera over a
		// 1000x1000 mask gives min(1.92, 1.08) = 1.08.
		if (MapController.Instance.ScaleFactor == 1f
			&& (mainCamera.pixelWidth > rectTransform.sizeDelta.x
				|| mainCamera.pixelHeight > rectTransform.sizeDelta.y))
		{
			float startScale = (float) mainCamera.pixelWidth/rectTransform.sizeDelta.x;
			float finalScale = (float) mainCamera.pixelHeight/rectTransform.sizeDelta.y;
			Vector3 finalRectScale = Vector3.one*(startScale > finalScale ? finalScale : startScale);
			mask.transform.localScale = finalRectScale;
		}

		yield return new WaitForSeconds(delay);
		SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.EnterTheMap());
		Tweener tweenerScale = mask.transform.DOScale(scale, scaleDuration).SetEase(Ease.InOutSine);

		mask.color = Color.black;
		mask.DOFade(0f, maskFadeDuration).SetDelay(maskFadeDelay).SetEase(Ease.Linear);

		yield return tweenerScale.WaitForCompletion();
		Kill(onComplete);
	}

	private void Kill(Action onComplete)
	{
		// Both the camera tween and the coroutine end here. Only the second arrival completes the
		// effect.
		coroutinesFinished++;
		if (coroutinesFinished == 2)
		{
			onComplete.Invoke();
			Destroy(gameObject);
		}
	}
}
