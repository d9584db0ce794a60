/*
 * Toggle that shows an ability icon and, while on, a description balloon. Setup loads the
 * description and picks the normal sprite by ability id and the tap sprite by ability type.
 * Turning the toggle on with no balloon held raises RequestCloseBalloons, spawns a balloon under
 * the toggle and raises BalloonCreated. Turning it off only raises RequestCloseBalloons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnitAbilityButton : MonoBehaviour
{
    [SerializeField]
    private SpriteHolder icons;
    [SerializeField]
    private Toggle button;
    [SerializeField]
    private Image buttonImage;
    [SerializeField]
    private Image buttonImageTap;

    public event Action RequestCloseBalloons = delegate { };
    public event Action BalloonCreated = delegate { };

    private string description;

    private BalloonMessage balloonInfoMessage;

    private Sprite sprite;
    private Sprite spriteTap;

    private void Awake()
    {
        button.onValueChanged.AddListener(OnButtonInfoValueChanged);
    }

    public void Setup(UnitAbilitiesManager.Ability ability)
    {
        description = UnitAbilitiesManager.Instance.GetDescription(ability.Id);

        sprite = icons.GetSprite(ability.Id.ToString());
        spriteTap = icons.GetSprite(ability.Type.ToString());

        buttonImage.sprite = sprite;
        buttonImage.SetNativeSize();

        buttonImageTap.sprite = spriteTap;
        buttonImageTap.SetNativeSize();
    }

    private void OnButtonInfoValueChanged(bool isOn)
    {
        if (balloonInfoMessage == null && isOn != false)
        {
            RequestCloseBalloons();
            balloonInfoMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(description, button.transform, Corners.CornerType.Bottom, true, 3f, false, false);
            balloonInfoMessage.SetTextAlignment(TextAnchor.MiddleCenter);
            // When the balloon closes by itself, the toggle is switched off. This re-enters the
            // value-changed handler with false and raises RequestCloseBalloons again.
            balloonInfoMessage.Closed += () => button.isOn = false;
            BalloonCreated();
        }
        else if (isOn == false)
        {
            RequestCloseBalloons();
        }
    }

    public void CloseBalloonInfoMessage()
    {
        if (balloonInfoMessage != null)
        {
            balloonInfoMessage.Close();
            // Clearing the field is what lets the next toggle-on spawn a fresh balloon, since the
            // handler only spawns when it is null.
            balloonInfoMessage = null;
        }
    }
}
