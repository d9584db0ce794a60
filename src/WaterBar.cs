/*
 * Draws a resource as a horizontal fill bar. It subscribes once to the resource's change event and
 * resizes the fill, moves the bubbles to the fill's edge and flashes a white strip over the part
 * that changed. Inactive bars ignore change events and resync with a zero delta in OnEnable. When
 * the resource reaches its maximum, looping icon-bounce and colour-blink tweens start. They are
 * killed, and the stored colour and icon height restored, once the resource drops below the
 * maximum.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WaterBar : MonoBehaviour
{
    [SerializeField] private Image icon = null;
    [SerializeField] private Image borderedBackground = null;
    [SerializeField] private Image background = null;
    [SerializeField] private Image bubbles = null;
    [SerializeField] private Image whitestripSizeable = null;
    [SerializeField] private Image whitestrip = null;
    [SerializeField] private Mask mask = null;
    [SerializeField] private TextV2 resourceCount = null;
    [SerializeField] private Animator bubblesAnimator = null;
    
    private float bubblesLength;
    private float backgroundLength;
    private float storagedY;
    
    private Color storaged;
    private Sequence iconSequence;
    private Sequence fadeSequence;
    private bool isPlayingFilledBarAnimation;

    protected WaterManager.ResourceInfo ResourceInfo => resourceInfo;
    private WaterManager.ResourceInfo resourceInfo;

    public virtual void Init(WaterManager.ResourceInfo resourceInfo)
    {
        // Init may run only once. A second call throws rather than subscribing to ResourceChanged
        // twice.
        if (this.resourceInfo != null)
        {
            throw new InvalidOperationException();
        }

        this.resourceInfo = resourceInfo;
        resourceInfo.ResourceChanged += OnResourceChanged;
        bubblesLength = bubbles.sprite.bounds.extents.x * 2;
        // Two is subtracted to match the mask, which is sized 2 smaller than the bordered
        // background, so a full bar fits inside the border.
        backgroundLength = borderedBackground.sprite.bounds.extents.x * 2 - 2;
        
        mask.rectTransform.sizeDelta = borderedBackground.rectTransform.sizeDelta - Vector2.one * 2;
        
        bubblesAnimator.Play("bubbles_" + resourceInfo.Type.ToString(), 0, 0.001f); // Init animation
        RecheckBar(0);
    }

    private void OnEnable()
    {
        RecheckBar(0);
        
        if (resourceInfo != null)
            bubblesAnimator.Play("bubbles_" + resourceInfo.Type.ToString(), 0, 0.001f); // Init animation
    }

    private void OnDestroy()
    {
        if (resourceInfo != null)
            resourceInfo.ResourceChanged -= OnResourceChanged;
    }

    private void OnResourceChanged(int delta)
    {
        // Inactive bars skip the strip animation. OnEnable later redraws the current value with a
        // zero delta.
        if (!gameObject.activeInHierarchy)
            return;
        
        RecheckBar(delta);
    }

    protected virtual void RecheckBar(int delta)
    {
        if (resourceInfo == null)
            return;
        
        // The casts avoid integer division, e.g. 50 / 100 gives 0.5 instead of 0.
        float percent = (float)resourceInfo.Resource / (float)resourceInfo.MaxValue;

        DoStrip(delta, percent);
        DoUpdate(percent);
        
        // Exact equality holds only when Resource equals MaxValue. The flag keeps the looping
        // tweens from being started twice or killed when not running.
        if (percent == 1 && !isPlayingFilledBarAnimation)
        {
            StartFilledBarAnim();    
        } else if (percent < 1 && isPlayingFilledBarAnimation)
        {
            EndFilledBarAnim();    
        }
    }

    private void DoStrip(int delta, float percent)
    {
        whitestrip.gameObject.SetActive(percent > 0);
        whitestripSizeable.DOFade(1f, 0f);
        var newSize = whitestripSizeable.rectTransform.sizeDelta;
        // The strip's width is the changed amount scaled to the bar, e.g. backgroundLength 198,
        // MaxValue 100 and delta ±10 give 19.8.
        newSize.x = (backgroundLength) * Mathf.Abs(delta) / resourceInfo.MaxValue;
        whitestripSizeable.rectTransform.sizeDelta = newSize;

        var newAnchoredPos = whitestripSizeable.rectTransform.anchoredPosition;
        // For a gain the strip starts where the fill used to end, e.g. percent 0.5 and delta +10
        // of 100 give 198 × 0.4 = 79.2, covering 79.2 to 99. For a loss it starts at the new fill
        // end, 99, covering the part that was removed.
        newAnchoredPos.x = backgroundLength * (percent - (delta <= 0 ? 0 : (float)delta / (float)resourceInfo.MaxValue));
        whitestripSizeable.rectTransform.anchoredPosition = newAnchoredPos;

        whitestripSizeable.DOFade(0f, 0.5f);
    }

    private void DoUpdate(float percent)
    {
        var newSize = background.rectTransform.sizeDelta;
        newSize.x = backgroundLength * percent;
        
        // The width is clamped to 0.1 rather than 0 when the bar is empty.
        if ( newSize.x < 0.1f )
            newSize.x = 0.1f;
        
        background.rectTransform.sizeDelta = newSize;
        resourceCount.text = resourceInfo.Resource.ToString();
        // Subtracting bubblesLength places the bubble sprite's right end at the fill edge.
        bubbles.transform.localPosition = new Vector3(backgroundLength * percent - bubblesLength, 0, 0);
    }

    private void StartFilledBarAnim()
    {
        // The resting icon height and background colour are saved so EndFilledBarAnim can restore
        // them after killing the tweens.
        storagedY = icon.rectTransform.localPosition.y;
        storaged = background.color;
        iconSequence = DOTween.Sequence();
        fadeSequence = DOTween.Sequence();
        isPlayingFilledBarAnimation = true; // do it first for callbacks etc
        
        iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY + 5, 0.1f));
        iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY - 2, 0.12f));
        iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY + 1, 0.1f));
        iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY, 0.1f));
        iconSequence.AppendInterval(0.6f);
        // Both sequences loop without end and stop only through Kill in EndFilledBarAnim.
        iconSequence.SetLoops(-1);
        iconSequence.Play();
        
        fadeSequence.Append(background.DOColor(Colors.BlinkingBarColors[resourceInfo.Type], 0.1f));
        fadeSequence.Append(background.DOColor(new Color(storaged.r, storaged.g, storaged.b, 1f), 0.82f));
        fadeSequence.AppendInterval(0.1f);
        fadeSequence.SetLoops(-1);
        fadeSequence.Play();
    }

    private void EndFilledBarAnim()
    {
        isPlayingFilledBarAnimation = false;
        
        // Kill(false) leaves the tween mid-way, so the colour and icon position are reset by hand
        // right after.
        fadeSequence.Kill(false);
        background.color = storaged;
        
        iconSequence.Kill(false);
        icon.rectTransform.localPosition = new Vector3(icon.rectTransform.localPosition.x, storagedY, icon.rectTransform.localPosition.z);
    }
}
