/*
 * Counts down to the final wave in the battle modes listed in Awake and then triggers it. One
 * coroutine, run on the GameController, waits for the zombie spawner to start and fades the panel
 * in once 80% of the time to the final wave has passed. It then ticks the timer each second, fades
 * out and fires the shake, sounds, crows, ground overlay and final-wave start. Battle end stops
 * that coroutine and fades the panel away.
 */
using System;
using System.Collections;
using UnityEngine;

using DG.Tweening;


public class FinalWaveUI: MonoBehaviour
{
    public const int TimePercentUntilAppear = 80;
    [SerializeField]
	private TextV2 timer = default;
	[SerializeField]
	private Crow crowPrefab = default;
	
	private CanvasGroup canvasGroup;

	private bool NeedAppear
	{
		get
		{
            if (!gameController.ZombieSpawner.IsSpawning)
                return false; //? still no final wave
            var elapsed = Time.fixedTime - startTime;
			// Float division turns 80 into 0.8, so with 100 seconds to the final wave the panel
			// appears at 80 elapsed seconds.
			return elapsed / secondsFromStartToFinalWave >= (float)(TimePercentUntilAppear / 100f);
		}
	}

	Color32 finalWaveOverlayColor = new Color32(0x7F, 0x65, 0x49, 0xFF);

	private GameController gameController;
	private Camera mainCamera;

	private float startTime;
	private int secondsFromStartToFinalWave;

	private bool isShownFinalWaveOverlay;

	private Coroutine coroutineUpdateUI;

	/// <summary>
	/// Other modes deactivate the object here, so Start never runs and no coroutine begins.
	/// </summary>
	private void Awake()
    {
		var mode = GameController.Settings.Mode;
		switch (mode)
		{
			case GameController.Mode.Campaign:
			case GameController.Mode.WallMart:
            case GameController.Mode.Xmas:
            case GameController.Mode.Rage:
                break; 
            default:
				gameObject.SetActive(false);
				return;
		}

        canvasGroup = GetComponent<CanvasGroup>();

		// INFO: FinalWave need to be set aside of progress bar if user has phone with notch.
		var notchOffset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Right);
		transform.SetLocalX(transform.localPosition.x - notchOffset);
	}

	private void Start()
    {
		canvasGroup.alpha = 0;
        gameController = GameController.Instance;    
		mainCamera = gameController.MainCamera;
		// Runs on the GameController rather than on this object, so OnBattleEnded must stop it
		// through the same controller.
		coroutineUpdateUI = gameController.StartCoroutine(CoUpdateUI());
        gameController.BattleEnded += OnBattleEnded;
    }

    private void OnDestroy()
    {
        if (gameController != null)
            gameController.BattleEnded -= OnBattleEnded;
    }

    Tweener tweenerFade = null;

	private IEnumerator CoUpdateUI()
	{
        while (!gameController.ZombieSpawner.IsSpawning)
		{
            yield return WaitFor.FixedUpdate; //? still no final wave			
        }

        startTime = gameController.ZombieSpawner.StartTime;
        secondsFromStartToFinalWave = gameController.ZombieSpawner.SecondsFromStartToFinalWave;

        while (!NeedAppear)
			yield return  WaitFor.Second; //? still not the time

        tweenerFade = canvasGroup.DOFade(1, 0.3f).OnKill(() => tweenerFade = null);
        while (true)
		{
            var elapsed = Time.fixedTime - startTime;
			UpdateUI(elapsed, secondsFromStartToFinalWave);
			// The last pass draws 00:00 before leaving the loop, since the remaining time is
			// clamped at zero.
			if (elapsed >= secondsFromStartToFinalWave)
                break;
			yield return WaitFor.Second;
		}
        tweenerFade = canvasGroup.DOFade(0, 0.3f).OnKill(() => tweenerFade = null);

        gameController.CameraController.ShakeOnGroundHit(6f, 1); //? after NeedAppear, not when FinalWave actually appear

		SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => m.FinalWave());
        AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.FinalWave);

        SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => m.PlayFinalWaveStart());

		SpawnCrows();
        if (!SandEffect.Active) //? under sand effect we should not overlay the ground
            ShowFinalWaveOverlay();

        GameController.Instance.InitFinalWave();
        Events.Instance.RaiseFinalWaveBegin();
    }

	private void UpdateUI(float elapsed, float total)
	{
		var percent = elapsed / total;
		if (percent >= 1f)
			percent = 1f;

		// Rounds the remaining time to the nearest second and clamps it at zero; e.g. total 90 and
		// elapsed 12.3 give 78, shown as 01:18 from the quotient and remainder by 60.
		var value = (int)(total - elapsed + 0.5f);

		if (value < 0)
		{
			value = 0;
		}

		var secs = value / 60;
		var msecs = value % 60;
		timer.text = $"{secs:00}:{msecs:00}";
	}

	private void SpawnCrows()
	{
		int crowsCount = 10;
		var pos = mainCamera.transform.position;
		pos.z = 0;

		// half screen width in units
		float halfScreenWidth = mainCamera.pixelWidth * mainCamera.orthographicSize / Screen.height; 
		for (int i = 0; i < crowsCount; i++)
		{
			var crow = Instantiate(crowPrefab);

			// Integer Random.Range excludes its max, so each crow starts 20 to 69 units past the
			// right edge and -20 to 139 units above the camera centre.
			Vector3 p = pos + new Vector3(halfScreenWidth + 20 + UnityEngine.Random.Range(0, 50), UnityEngine.Random.Range(-20, 140), 0);
			crow.transform.position = p;
		}
	}
	private void ShowFinalWaveOverlay()
	{
		if (GameController.Instance == null)
			return;

		// The flag keeps the overlay colour tween from starting twice.
		if (isShownFinalWaveOverlay)
			return;

		isShownFinalWaveOverlay = true;

		var overlayEffect = GameController.Instance.MainCameraOverlay;
		DOTween.To(() => overlayEffect.overlayColor, (i) => overlayEffect.overlayColor = i, finalWaveOverlayColor, 1.0f);
	}

	private void OnBattleEnded()
	{
        tweenerFade?.Kill(false);
        // Killing the tween without completing it leaves alpha where it was, and the 0.5 s fade
        // then starts from there.
        gameController.StopCoroutine(coroutineUpdateUI);
        canvasGroup.DOFade(0.0f, 0.5f).OnComplete(delegate ()
		{
			gameObject.SetActive(false);
		});
	}
}
