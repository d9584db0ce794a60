/*
 * Drives a bar whose visible length comes from the Progress fraction, applied by moving the right
 * anchor of a mask rect, and exposes setters for colour, width, label text, background
 * transparency and a jumping clock icon. Outside production builds a button raises
 * CheatButtonClicked.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public event Action CheatButtonClicked = delegate { };

    [SerializeField]
    private Button speedButton = default;
    [SerializeField]
    private TextV2 progressText = default;

    [SerializeField]
    private RectTransform mask = default;
    [SerializeField]
    private RectTransform barMaskRect = default;

    [SerializeField]
    private GreenGlow glow = default;

    [SerializeField]
    private Image imageBorder = default;
    [SerializeField]
    private Image imageBackground = default;
    [SerializeField]
    private Image imageForeground = default;
    [SerializeField]
    private Image imageClock = default;

    [SerializeField, Range(0, 1)]
    private float progress = 0; // Using for setting value in inspector

    private bool isTransparentBackground;
    private JumpingAnimation clockJumping;

    public Image ImageClock { get { return imageClock; } }
    public bool ClockJumping
    {
        set
        {
            if (clockJumping == null)
                clockJumping = imageClock.gameObject.AddComponent<JumpingAnimation>();

            clockJumping.enabled = value;
        }
    }

    public Colors.CommonEnum Color
    {
        set
        {
            switch (value)
            {
                case Colors.CommonEnum.Green:
                    imageForeground.color = Colors.ProgressBarGreen;
                    break;

                case Colors.CommonEnum.Yellow:
                    imageForeground.color = Colors.ProgressBarYellow;
                    break;

                default:
                    // Only green and yellow have bar colours; any other value throws before the
                    // glow is changed.
                    throw new System.Exception("Unexpected color: " + value);
            }

            glow.Color = value;
        }
    }

    public float Width
    {
        set
        {
            var selfRT = (RectTransform)transform;
            var size = selfRT.sizeDelta;
            size.x = value;
            selfRT.sizeDelta = size;
            // The glow is resized after the rect so it matches the new width.
            glow.RefreshWidth();
        }
    }

    public float Progress
    {
        get { return progress; }
        set
        {
            if (progress == value)
                return;

            progress = value;
            UpdateBar();
        }
    }

    public string Text
    {
        set
        {
            progressText.text = value;
        }
    }

    public bool IsTransparentBackground
    {
        get { return isTransparentBackground; }
        set
        {
            // Starts false, so setting false first changes nothing and the images keep their
            // authored alpha; true dims the border to 0.6 and the background to 0.1.
            if (isTransparentBackground == value)
                return;

            isTransparentBackground = value;
            imageBorder.SetAlpha(!value ? 1.0f : 0.6f);
            imageBackground.SetAlpha(!value ? 1.0f : 0.1f);
        }
    }

    void Awake()
    {
        if (!Game.IsProduction)
            speedButton.onClick.AddListener(OnCheatButtonClicked);

        UpdateBar();
    }

    void OnCheatButtonClicked()
    {
        CheatButtonClicked();
    }

    private void UpdateBar()
    {
        if (mask != null)
            mask.gameObject.SetActive(progress >= 0.0001f);

        if (barMaskRect != null)
        {
            var anchorMax = barMaskRect.anchorMax;
            // For example, progress 0.25 moves the right anchor a quarter of the way across the
            // parent.
            anchorMax.x = progress;
            barMaskRect.anchorMax = anchorMax;
        }
    }
}
