/*
 * Claim button label that resets to the default localized claim text each time it is enabled. It
 * also adds a click-sound component in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClaimButton : MonoBehaviour
{
    private const string DefaultLocalizationKey = "gui.btn.claim";

    [SerializeField] private TextV2 claimLabel;

    private void Awake()
    {
        gameObject.AddComponent<OnClickSound>();
    }

    private void OnEnable()
    {
        SetText(null);
    }

    public void SetText(string localizationKey)
    {
        // A null or empty key falls back to the default.
        if (string.IsNullOrEmpty(localizationKey))
        {
            localizationKey = DefaultLocalizationKey;
        }
        claimLabel.text = LocalizationManager.Instance.Get(localizationKey);
    }
}
