/*
 * Retry control that lets the player watch a rewarded video to earn the stamina for a restart. A
 * click sets a waiting flag and fades the screen in the ads color. When the fade completes, it
 * subscribes to the quest's finish event, locks user input and plays the video. When the video
 * finishes, it unsubscribes, unlocks input and claims any pending reward. It then exits the battle
 * if stamina now covers the cost, and otherwise hides the fade at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RetryVideoButton : MonoBehaviour
{
    [SerializeField]
    private Button buttonVideo;
    [SerializeField]
    private TextV2 textButtonVideo;

    private RestartMissionStaminaVideoQuest VideoQuest
    {
        get { return SpecialQuestManager.Instance.RestartMissionStamina; }
    }

    public bool VideoAvailable { get { return VideoQuest.CheckVideoAvailability(true); } }

    private int costStamina;
    private bool isCampaign;

    /// <summary>
    /// Blocks repeat clicks while the fade or video runs, and tells OnVideoFinished and OnDestroy
    /// whether the finish subscription is live.
    /// </summary>
    private bool awaitingForFinishStaminaVideo = false;

    public event Action<bool> LockUserFeedbackChanged = delegate { };

    public void Init(int costStamina)
    {
        this.costStamina = costStamina;
        textButtonVideo.text = LocalizationManager.Instance.Get("gui.btn.retry");

        buttonVideo.onClick.AddListener(OnButtonVideoClicked);
    }

    public void SetActive(bool isOn)
    {
        transform.parent.gameObject.SetActive(isOn);
    }

    private void OnButtonVideoClicked()
    {
        if (GameController.Instance.ExitProcessStarted)
        {
            return;
        }

        if (!VideoQuest.IsVideoAvailable)
        {
            Debug.LogWarning("OnButtonWatchVideoClicked called, but video is not available");
            SetActive(false);
            return;
        }
        if (awaitingForFinishStaminaVideo)
        {
            Debug.LogWarning("Aready waiting for finish stamina video");
            return;
        }

        awaitingForFinishStaminaVideo = true;

        GameController.Instance.FadeController.FadeColor = Colors.AdsBackground;
        GameController.Instance.FadeController.ShowFade(LaunchVideo);
    }

    private void LaunchVideo()
    {
        // The ads color is only for the fade into the video, so the original color is put back
        // before later fades use the controller.
        GameController.Instance.FadeController.FadeColor = GameController.Instance.FadeController.OriginalColor;

        VideoQuest.VideoFinished += OnVideoFinished;
        LockUserFeedbackChanged(true);
        VideoQuest.PlayVideo();
    }

    private void OnVideoFinished()
    {
        if (!awaitingForFinishStaminaVideo) return;

        awaitingForFinishStaminaVideo = false;
        VideoQuest.VideoFinished -= OnVideoFinished;
        LockUserFeedbackChanged(false);

        if (VideoQuest.IsWaitingForClaim)
        {
            VideoQuest.ClaimReward(false);

            // Stamina is checked again after claiming because the reward may still not reach
            // costStamina, and an exit already in progress also blocks the restart.
            if (!GameController.Instance.ExitProcessStarted && StaminaManager.Instance.Stamina >= costStamina)
            {
                GameController.Instance.ExitFromBattle(true, false,
                    () => StaminaManager.Instance.Remove(costStamina)
                );
                return;
            }
            else
            {
                Debug.LogWarning("Video finished, but still can't restart mission");
            }
        }

        // Reached when no reward was waiting or the restart was refused, so the fade left over
        // from the click is removed immediately.
        GameController.Instance.FadeController.InstantHideFade();
    }

    private void OnDestroy()
    {
        // Drops the subscription so a video finishing after destruction does not call into this
        // object.
        if (awaitingForFinishStaminaVideo)
        {
            VideoQuest.VideoFinished -= OnVideoFinished;
            awaitingForFinishStaminaVideo = false;
        }
    }
}
