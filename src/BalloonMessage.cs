/*
 * Shows a speech balloon that fades in with its text and can close itself when an ancestor
 * ScrollRect moves. When fitToScreen is set, it can also shift sideways to stay inside the HUD
 * canvas, moving its pointer corner the opposite way so the tip stays where it was. Closing can
 * come from the close button, from disabling, from scroll movement or from a direct Close call.
 * Each of these raises Closed once, fades out and destroys the GameObject. The scroll listener is
 * attached by Init when the component is enabled, or by OnEnable otherwise.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BalloonMessage : MonoBehaviour {
    [SerializeField]
    Corners corners;
    [SerializeField]
    RectTransform mainTransform;
    [SerializeField]
    TextV2 message;
    [SerializeField]
    CanvasGroup canvasGroup;
    [SerializeField]
    VerticalLayoutGroup mainLayourGroup;
    [SerializeField]
    Button buttonClose;
    [SerializeField]
    HorizontalLayoutGroup groupBalloon;
    /// <summary>
    /// Makes Close run its event and fade only once. The Destroy at the end of the fade disables
    /// the object, so OnDisable calls Close again and must find this already set.
    /// </summary>
    bool isClosing = false;

    /// <summary>
    /// Set only by Init when closeOnScroll is requested and some ancestor has a ScrollRect.
    /// prevScrollPos is that scroll's normalized position, captured when it was found.
    /// </summary>
    private ScrollRect scrollRect;
    private Vector2 prevScrollPos;
    /// <summary>
    /// Lets both Init and OnEnable call AddScrollListener without subscribing twice.
    /// </summary>
    private bool addedScrollListener;

    public Vector2 AnchoredPosition {
        get { return this.mainTransform.anchoredPosition; }
        set { this.mainTransform.anchoredPosition = value; }
    }

    public event Action Closed = delegate { };

    void Awake() {
        this.buttonClose.onClick.AddListener(this.OnButtonCloseClicked);
    }

    void OnEnable() {
        this.AddScrollListener();
    }

    /// <summary>
    /// Disabling the balloon closes it, which also schedules its destruction.
    /// </summary>
    void OnDisable() {
        this.Close();
    }

    void OnButtonCloseClicked() {
        this.Close();
    }

    public void Init(Corners.CornerType cornerType, string text, bool closeOnClick, bool changeAnchor, bool closeOnScroll, bool fitToScreen) {
        this.corners.Init(cornerType, this.mainLayourGroup, changeAnchor, true);
        // With closeOnClick false the balloon neither takes input nor blocks raycasts, so clicks
        // reach whatever lies beneath it.
        this.canvasGroup.interactable = closeOnClick;
        this.canvasGroup.blocksRaycasts = closeOnClick;
        this.buttonClose.gameObject.SetActive(closeOnClick);
        // Alpha is reset before the 0.1 second fade to 1, so each Init fades in from invisible.
        this.canvasGroup.alpha = 0;
        this.message.text = text;
        this.canvasGroup.DOFade(1, 0.1f);
        if (closeOnScroll) {
            ScrollRect scroll = this.FindScroll();
            if (scroll != null) {
                this.scrollRect = scroll;
                // A disabled component gets its listener later, from OnEnable.
                if (this.enabled)
                    this.AddScrollListener();
            }
        }
        if (fitToScreen) {
            // Fitting is horizontal only and applies only to the Top and Bottom corners.
            if (cornerType == Corners.CornerType.Bottom || cornerType == Corners.CornerType.Top) {
                RectTransform rectTransform = (RectTransform)this.transform;
                // Центр по X
                float centerX = rectTransform.GetWorldCenter().x;

                // Считаем максимально возможную ширину, исходя из Preferred ширины на данном экране и длины текста
                float maxWidth = rectTransform.rect.width - this.groupBalloon.padding.left
                                 - this.groupBalloon.padding.right;
                // Text width is clamped to the room left inside the padding. Example: rect width
                // 400 with padding 20 and 20 gives a maximum of 360; preferred text width 500
                // clamps to 360, so the balloon width is 400 and its half is 200.
                float textWidth = this.message.preferredWidth;
                if (textWidth > maxWidth)
                    textWidth = maxWidth;
                float preferredWidth = textWidth + this.groupBalloon.padding.left + this.groupBalloon.padding.right;
                // The cast truncates before the integer division, so a width of 401.7 becomes 401,
                // and the half becomes 200.
                int halfBalloonWidth = (int)preferredWidth / 2;

                // Получаем границ игрового HUD
                Vector3[] v = new Vector3[4];
                RectTransform canvasHudRectTransform = (RectTransform)Game.Instance.SceneController.CanvasHUD.transform;
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so v[0].x
                // is the HUD's left edge and v[2].x its right edge, each inset by 4 below.
                canvasHudRectTransform.GetWorldCorners(v);


                // Проверяем, чтобы облачко не выходило за правую границу игрового худа
                bool needOffsetX = false;
                float rightCornerX = centerX + halfBalloonWidth;
                float rightHudX = v[2].x - 4;
                float distance = rightCornerX - rightHudX;
                // A positive distance means overflow on the right. Only when the right side fits
                // is distance recomputed for the left, where a negative value means overflow.
                // Example: center 100, half width 200, right limit 250 gives distance 50; the
                // balloon moves left by 50 and the corner moves right by 50.
                if (distance > 0) {
                    needOffsetX = true;
                }
                else {
                    // Проверяем, чтобы облачко не выходило за левую границу игрового худа
                    float leftCornerX = centerX - halfBalloonWidth;
                    float leftHudX = v[0].x + 4;
                    distance = leftCornerX - leftHudX;
                    if (distance < 0) {
                        needOffsetX = true;
                    }
                }

                // Выравниваем
                if (needOffsetX) {
                    // Само облачко
                    rectTransform.SetAnchoredPosX(rectTransform.anchoredPosition.x - distance);
                    // Треугольная подпорка
                    this.corners.ActiveCorner.SetAnchoredPosX(this.corners.ActiveCorner.anchoredPosition.x + distance);
                }
            }
        }
    }

    void AddScrollListener() {
        if (!this.addedScrollListener && this.scrollRect != null) {
            this.addedScrollListener = true;
            this.scrollRect.onValueChanged.AddListener(this.OnScrollValueChanged);
        }
    }

    /// <summary>
    /// Clearing scrollRect makes later AddScrollListener calls do nothing.
    /// </summary>
    void RemoveScrollListener() {
        if (this.addedScrollListener && this.scrollRect != null) {
            this.scrollRect.onValueChanged.RemoveListener(this.OnScrollValueChanged);
            this.scrollRect = null;
        }
    }

    public void SetMaxWidth(int maxWidth) {
        Vector2 sizeDelta = this.mainTransform.sizeDelta;
        sizeDelta.x = maxWidth;
        this.mainTransform.sizeDelta = sizeDelta;
    }

    public void OverrideChildAlignment(TextAnchor alignment) {
        this.mainLayourGroup.childAlignment = alignment;
    }

    public void SetTextAlignment(TextAnchor alignment) {
        this.message.alignment = alignment;
    }

    /// <summary>
    /// The listener is removed before the guards, so every call unhooks it. Closed runs
    /// synchronously before the fade; its default empty delegate makes a null check unnecessary.
    /// </summary>
    public void Close() {
        this.RemoveScrollListener();
        if (this.canvasGroup == null)
            return;
        if (this.isClosing)
            return;
        this.isClosing = true;
        Closed();
        // fade text
        this.canvasGroup.DOFade(0, 0.1f).OnComplete(() => {
            // destroy balloon object
            Destroy(this.gameObject);
        });
    }

    /// <summary>
    /// Takes the nearest ancestor with a ScrollRect. It stops that scroll's inertia and records its
    /// position as the baseline, so a fling still in progress does not close the balloon at once.
    /// </summary>
    private ScrollRect FindScroll() {
        for (Transform parent = this.transform.parent; parent != null; parent = parent.parent) {
            ScrollRect scrollRect = parent.GetComponent<ScrollRect>();

            if (scrollRect != null) {
                scrollRect.StopMovement();
                this.prevScrollPos = scrollRect.normalizedPosition;
                return scrollRect;
            }
        }
        return null;
    }

    private void OnScrollValueChanged(Vector2 arg0) {
        // Normalized movements shorter than 0.01 (squared length under 0.0001) are ignored. Any
        // larger move updates the baseline and closes the balloon.
        if (Vector2.SqrMagnitude(this.scrollRect.normalizedPosition - this.prevScrollPos) < 0.0001f) {
            return;
        }
        this.prevScrollPos = this.scrollRect.normalizedPosition;
        this.Close();
    }
}
