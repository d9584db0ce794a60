/*
 * Localizes the caption of a video button to one of three texts and forwards its clicks through
 * the Clicked event.
 */
using UnityEngine;
using UnityEngine.UI;

public class WatchVideoButton : MonoBehaviour
{
    public enum TextType
    {
        Get,
        Watch,
        SpeedUp,
    }

    [SerializeField] private TextV2 text;

    public event System.Action Clicked;


    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnButtonClicked);
    }

    /// <summary>
    /// Each TextType maps to a fixed localization key. The localized string replaces the label
    /// text.
    /// </summary>
    public void Init(TextType textType)
    {
        string key = null;
        switch (textType)
        {
            case TextType.Get:
                key = "btn.get";
                break;
            case TextType.Watch:
                key = "btn.watch";
                break;
            case TextType.SpeedUp:
                key = "gui.btn.speedup";
                break;
        }
        text.text = LocalizationManager.Instance.Get(key);
    }

    private void OnButtonClicked()
    {
        // Raised once for each click of the attached Button.
        Clicked();
    }
}
