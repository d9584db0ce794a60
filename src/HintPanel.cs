/*
 * Fills in a hint text on enable from a tip looked up by context and fades it in, or switches
 * itself off when no tip exists.
 */
using DG.Tweening;
using UnityEngine;

public class HintPanel : MonoBehaviour
{
    private const float AppearDuration = 0.1f;

    [SerializeField] private string hintContext;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TextV2 hintText;

    [SerializeField] private CommonMenu menu;

    private void OnEnable()
    {
        if (hintContext == "loading")
        {
            // The loading context skips TipsManager and the fade. Random.Range(0, 101) gives
            // 0–100, so 51–100 picks the first tip and 0–50 the second.
            hintText.text = LocalizationManager.Instance.Get(Random.Range(0, 101) > 50 ? "tip.loading.1" : "tip.loading.2");
            return;
        }

        var tipId = TipsManager.Instance.GetTipId(hintContext);
        if (string.IsNullOrEmpty(tipId))
        {
            gameObject.SetActive(false);
            return;
        }

        hintText.text = LocalizationManager.Instance.Get(tipId);
        gameObject.SetActive(true);

        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1f, AppearDuration);
    }

    public void ShowTip()
    {
        gameObject.SetActive(true);
        canvasGroup.alpha = 1;
    }

    public void HideTip()
    {
        gameObject.SetActive(false);
    }
}
