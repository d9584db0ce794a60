/*
 * Provides a non-production debug panel with three buttons: toggle the ad manager's fake ad zones,
 * grant exactly the XP missing for the next rank, and switch the high frame rate between a cap of
 * 20 and the value it had before.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasDebug : MonoBehaviour
{
	[SerializeField]
	private Button buttonFakeAdZones;
	[SerializeField]
	private Button buttonTest;
	[SerializeField]
	private Button buttonLowFps;

	[SerializeField]
	private Text textLowFps;

	private bool lowFps;
	private int hightFpsToRestore;

	private void Awake()
	{
		// Returns before any listener is added, so in production the panel is hidden and inert.
		if (Game.IsProduction)
		{
			gameObject.SetActive(false);
			return;
		}
		buttonFakeAdZones.onClick.AddListener(OnFakeAdZonesClicked);
		buttonTest.onClick.AddListener(OnButtonTestClicked);
		buttonLowFps.onClick.AddListener(OnButtonLowFpsClicked);

		UpdateFakeAdZonesButton();
	}

	private void OnFakeAdZonesClicked()
	{
		AdManager.Instance.UnityAdsManager.IsFakeAdZonesOn = !AdManager.Instance.UnityAdsManager.IsFakeAdZonesOn;
		UpdateFakeAdZonesButton();
	}

	private void UpdateFakeAdZonesButton()
	{
		buttonFakeAdZones.GetComponentInChildren<Text>().text = "Fake ad zones: " +
			((AdManager.Instance.UnityAdsManager.IsFakeAdZonesOn == false) ? "off" : "on");
	}

	private void OnButtonLowFpsClicked()
	{
		lowFps = !lowFps;
		textLowFps.text = (lowFps == false) ?
			"Low fps" + System.Environment.NewLine + "disabled" :
			"Low fps" + System.Environment.NewLine + "enabled";
		if (lowFps)
		{
			// The current value is stored before the override so that the next click can put it
			// back.
			hightFpsToRestore = FpsManager.Instance.HighFPS;
			FpsManager.Instance.DebugOverrideHighFPS(20);
		}
		else
		{
			FpsManager.Instance.DebugOverrideHighFPS(hightFpsToRestore);
		}
	}

	private void OnButtonTestClicked()
	{
		Debug.Log("OnButtonTestClicked");
		// Adds only the missing amount; for example, required 500 and current 320 adds 180.
		RankStorage.Instance.AddXP(RankStorage.Instance.RequiredXP - RankStorage.Instance.XP);
	}
}
