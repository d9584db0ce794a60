using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pinned photo of a unit on a zombiepedia page, with its shadows and staple.
/// </summary>
public class ZP_foto : ZombiepediaPageElement
{
    [SerializeField] private Image shadowBottom;
    [SerializeField] private Image shadowRight;
    [SerializeField] private Image staple;

    public Image ShadowBottom { get { return shadowBottom; } }
    public Image ShadowRight { get { return shadowRight; } }
    public Image Staple { get { return staple; } }

    /// <summary>
    /// The picture itself is rendered into the photo by the zombiepedia camera; here only the right
    /// shadow is set, which falls on right-hand pages.
    /// </summary>
    public override void Init(ZombiepediaInitInfo info)
    {
        base.Init(info);
        if (shadowRight != null)
        {
            shadowRight.gameObject.SetActive(info.PageSide != ZombiepediaMenu.PageSideType.Left);
        }
    }
}
