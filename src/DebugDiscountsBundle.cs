/*
 * A clickable debug bundle entry that carries a settable shop element and sequence item, and
 * passes itself to Clicked when its button is pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class DebugDiscountsBundle : MonoBehaviour
{
    [SerializeField] private Text title;
    [SerializeField] private RawImage bg;
    [SerializeField] private Button bundleButton;

    /// <summary>
    /// The empty default handler lets the Awake listener raise the event without a null check.
    /// </summary>
    public event Action<DebugDiscountsBundle> Clicked = (DebugDiscountsBundle sender) => { };
    public Text Title => title;
    public DiscountElementShopBundle Element { get; set; }
    public Discount.ISequenceItem Item { get; set; }
    public RawImage Bg => bg;

    private void Awake()
    {
        bundleButton.onClick.AddListener(() => Clicked(this));
    }
}
