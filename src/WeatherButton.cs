/*
 * Shows a weather icon on a toggle. Switching the toggle on opens a balloon with the localized
 * weather description, and switching it off closes that balloon. The listener is attached only
 * while the object is enabled. Setup must run first, so the description and icons are set before
 * the toggle is used.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeatherButton : MonoBehaviour
{
    public event System.Action<bool> OnButtonValueChangedEvent = delegate (bool isOn) { };

    [SerializeField] private SpriteHolder icons;
    [SerializeField] private Toggle button;
    [SerializeField] private Image buttonImage;
    [SerializeField] private Image buttonImageTap;

    private string description;
    private BalloonMessage balloonMessage;

    private void OnEnable()
    {
        button.onValueChanged.AddListener(OnButtonValueChanged);
    }

    private void OnDisable()
    {
        button.onValueChanged.RemoveListener(OnButtonValueChanged);
    }

    public void Setup(MissionInfo.WeatherTypes weatherType)
    {
        // Despite its name, spriteName holds the localized description text, and the balloon
        // displays it.
        string spriteName = LocalizationManager.Instance.Get("gui.btn.weather." + weatherType);
        this.description = spriteName;

        string weatherName = weatherType.ToString();
        var sprite = icons.GetSprite(weatherName);
        buttonImage.sprite = sprite;
        buttonImage.SetNativeSize();

        // The tap icon's name is the enum name with "Tap" appended; for example, value X looks up
        // "XTap".
        var spriteTap = icons.GetSprite(weatherName + "Tap");
        buttonImageTap.sprite = spriteTap;
        buttonImageTap.SetNativeSize();
    }

    private void OnButtonValueChanged(bool isOn)
    {
        if (isOn)
        {
            // At most one balloon exists at a time; a repeated "on" keeps the existing one.
            if (balloonMessage == null)
            {
                balloonMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(description, button.transform, Corners.CornerType.Bottom, true);
                balloonMessage.SetTextAlignment(TextAnchor.MiddleCenter);

                // When the balloon closes from its own side, the toggle switches off, so toggle
                // and balloon stay in step.
                balloonMessage.Closed += () => button.isOn = false;
            }
        }
        else
        {
            CloseBalloonMessage();
        }

        // The event fires for both on and off, after the balloon has been handled.
        OnButtonValueChangedEvent(isOn);
    }

    public void CloseBalloonMessage()
    {
        if (balloonMessage != null)
        {
            balloonMessage.Close();
            // Cleared so the next switch-on spawns a fresh balloon.
            balloonMessage = null;
        }
    }
}
