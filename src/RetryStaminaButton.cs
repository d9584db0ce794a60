/*
 * Defeat-screen retry control that restarts the battle by spending stamina. Init stores the cost,
 * fills both labels and hooks the click. The click handler ignores input once an exit is under way
 * and throws if stamina is short. Otherwise it asks GameController to exit the battle, passing a
 * callback that removes the cost.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RetryStaminaButton : MonoBehaviour
{
    [SerializeField]
    private Button buttonRetry;
    [SerializeField]
    private TextV2 textFuelCount;
    [SerializeField]
    private GreenGlow buttonRetryGlow;
    [SerializeField]
    private TextV2 textButtonRetry;

    private int costStamina;

    public void Init(int costStamina)
    {
        this.costStamina = costStamina;
        textFuelCount.text = costStamina.ToString();
        textButtonRetry.text = LocalizationManager.Instance.Get("gui.menu.defeat.retrySmallText");

        buttonRetry.onClick.AddListener(OnButtonRetryClicked);
    }

    public void SetActive(bool isOn)
    {
        transform.parent.gameObject.SetActive(isOn);
        buttonRetryGlow.gameObject.SetActive(isOn);
    }

    private void OnButtonRetryClicked()
    {
        if (GameController.Instance.ExitProcessStarted)
        {
            return;
        }

        var playerStamina = StaminaManager.Instance.Stamina;
        if (playerStamina < costStamina)
        {
            // Reaching here means the button was clickable without enough stamina, and throwing
            // keeps the exit from starting.
            throw new Exception("Clicked 'Retry', but haven't stamina to restart. Have: " + playerStamina + "; Need: " + costStamina);
        }

        // The cost is not removed here but inside the callback handed to ExitFromBattle, so when
        // it is spent is up to GameController.
        GameController.Instance.ExitFromBattle(true, true,
            () => StaminaManager.Instance.Remove(costStamina)
        );
    }
}
