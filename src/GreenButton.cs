/*
 * Button whose content drops a few units while pressed, which can turn grayscale, and which shows
 * a glow only when not gray, not pressed, required and affordable. Pointer events move the content
 * unless ManualControl is set, in which case callers drive MoveContentDown and MoveContentUp
 * themselves. The glow is recomputed whenever the gray state, the glow requirement, the pressed
 * state or the nameplate's currency state changes. The nameplate is listened to only while the
 * button is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GreenButton : Button
{
    [SerializeField] private RectTransform transformToMove = null;
    [SerializeField] private GreenGlow glow = null;
    [SerializeField] private TextV2 text = null;
    [SerializeField] private CostNameplate costNameplate = null;
    [SerializeField] private bool addClickSound = true;

    /// <summary>
    /// Resting Y of the moved content, captured in Awake; presses offset from it by
    /// MoveContentDistY.
    /// </summary>
    private float contentOrigY;
    private bool isGray;
    private MaterialGroupReplacer replacer;
    private bool requireGlow = true;

    private const float MoveContentDistY = 3.0f;

    public bool ManualControl { get; set; }
    public bool DenyContentUp { get; set; }
    public bool ContentDown { get; private set; }

    public TextV2 Text
    {
        get { return text; }
        private set { text = value; }
    }

    public CostNameplate CostNameplate
    {
        get { return costNameplate; }
    }

    public bool IsGray
    {
        get
        {
            return isGray;
        }
        set
        {
            isGray = value;
            SetGrayReplacer(value);
            UpdateGlow();
        }
    }

    public bool RequireGlow
    {
        set
        {
            requireGlow = value;
            UpdateGlow();
        }
    }

    private void SetGrayReplacer(bool enable)
    {
        // The replacer is added on the first request to gray and only toggled after that, so a
        // button never grayed gets no such component.
        if (replacer == null)
        {
            if (enable)
            {
                replacer = this.GetOrAddComponent<MaterialGroupReplacer>();
                replacer.Material = Materials.Instance.UIGrayscaleGreenish;
            }
        }

        if (replacer != null)
        {
            replacer.enabled = enable;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        
        // Falls back to the first child, so a button without an assigned transform needs at least
        // one child.
        if (transformToMove == null)
        {
            transformToMove = (RectTransform)transform.GetChild(0).transform;
        }

        contentOrigY = transformToMove.anchoredPosition.y;

        // Skips adding a sound when one is already attached, so a click does not play two sounds.
        if (addClickSound && GetComponent<OnClickSound>() == null)
        {
            gameObject.AddComponent<OnClickSound>();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // ReferenceEquals checks only whether the field is unassigned, bypassing Unity's ==
        // overload, which also treats destroyed objects as null.
        if (!object.ReferenceEquals(costNameplate, null))
        {
            costNameplate.HasEnoughCurrencyChanged += CostNameplate_HasEnoughCurrencyChanged;
        }

        UpdateGlow();
    }

    protected override void OnDisable()
    {
        if (!object.ReferenceEquals(costNameplate, null))
        {
            costNameplate.HasEnoughCurrencyChanged -= CostNameplate_HasEnoughCurrencyChanged;
        }

        base.OnDisable();
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);

        if (ManualControl)
        {
            return;
        }

        // A non-interactable button still gets the base handling but keeps its content in place.
        if (!IsInteractable())
        {
            return;
        }

        MoveContentDown();
    }

    public void MoveContentDown()
    {
        // Example: with contentOrigY at 10, the content moves to 7. The position is set on every
        // call, but the glow refreshes only when the state changes.
        transformToMove.SetAnchoredPosY(contentOrigY - MoveContentDistY);
        if (!ContentDown)
        {
            ContentDown = true;
            UpdateGlow();
        }
    }

    public void MoveContentUp()
    {
        // DenyContentUp keeps the content down against both pointer events and direct calls.
        if (DenyContentUp)
        {
            return;
        }

        if (transformToMove != null)
        {
            transformToMove.SetAnchoredPosY(contentOrigY);
            if (ContentDown)
            {
                ContentDown = false;
                UpdateGlow();
            }
        }
    }

    private void UpdateGlow()
    {
        if (glow == null)
        {
            return;
        }

        // Every condition must hold; with no nameplate, the currency check passes.
        var glowShouldBeEnabled = !isGray && requireGlow && !ContentDown && (object.ReferenceEquals(costNameplate, null) || costNameplate.HasEnoughCurrency);
        // Comparing first means SetActive runs only on a real change.
        if (glow.gameObject.activeSelf != glowShouldBeEnabled)
        {
            glow.gameObject.SetActive(glowShouldBeEnabled);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);

        if (ManualControl)
        {
            return;
        }

        MoveContentUp();
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        if (ManualControl)
        {
            return;
        }

        MoveContentUp();
    }

    private void CostNameplate_HasEnoughCurrencyChanged(bool enough)
    {
        UpdateGlow();
    }
}
