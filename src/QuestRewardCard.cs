using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card (as in the assistant's pack shop) whose content is drawn by a refresher: the card keeps
/// its parts by <see cref="Element"/> in a <see cref="RefreshHelper"/>, and the refresher shows the
/// ones it needs on every Refresh.
/// </summary>
public class QuestRewardCard : MonoBehaviour
{
    /// <summary>
    /// Draws a card's content.
    /// </summary>
    public interface IQuestRewardCardRefresher
    {
        void Refresh(QuestRewardCard card);
    }

    public enum Element
    {
        canvas,
        cardLayout,
        packImage,
        titleRewardInstance,
        hugeBtnBuyRealCurrency,
        hugeBtnBuyGameCurrency,
    }

    private const float JumpHeight = 6f;
    private const float HighJumpHeight = 14f;
    private const float JumpDurationSec = 0.3f;

    [SerializeField]
    private CanvasGroup canvas;
    [SerializeField]
    private RectTransform cardLayout;
    [SerializeField]
    private Image packImage;
    [SerializeField]
    private PrefabInstance titleRewardInstance;
    [SerializeField]
    private ButtonBuyRealCurrency hugeBtnBuyRealCurrency;
    [SerializeField]
    private ButtonBuyBig hugeBtnBuyGameCurrency;

    private Tween jumpTween;
    private float restY;

    public RefreshHelper UI { get; private set; }

    /// <summary>
    /// Registers the card's parts and has the refresher draw it.
    /// </summary>
    public void Init(IQuestRewardCardRefresher refresher)
    {
        if (UI == null)
        {
            UI = new RefreshHelper();
            UI.Push(Element.canvas, canvas);
            UI.Push(Element.cardLayout, cardLayout);
            UI.Push(Element.packImage, packImage);
            UI.Push(Element.titleRewardInstance, titleRewardInstance);
            UI.Push(Element.hugeBtnBuyRealCurrency, hugeBtnBuyRealCurrency);
            UI.Push(Element.hugeBtnBuyGameCurrency, hugeBtnBuyGameCurrency);
            restY = cardLayout.localPosition.y;
        }

        refresher.Refresh(this);
    }

    /// <summary>
    /// Bounces the card's layout up and back to draw the eye, e.g. to a purchase or to the pack
    /// that covers a missing amount.
    /// </summary>
    public void DoJumpAnimation(bool high = false)
    {
        if (jumpTween != null)
            jumpTween.Kill();

        Vector3 position = cardLayout.localPosition;
        position.y = restY;
        cardLayout.localPosition = position;
        jumpTween = cardLayout.DOLocalMoveY(restY + (high ? HighJumpHeight : JumpHeight), JumpDurationSec / 2f)
            .SetLoops(2, LoopType.Yoyo);
    }

    private void OnDestroy()
    {
        if (jumpTween != null)
            jumpTween.Kill();
    }
}
