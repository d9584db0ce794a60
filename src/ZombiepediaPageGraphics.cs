/*
 * Draws one half of a book spread as a UI Graphic whose mesh is built by one of the parent menu's
 * flip animations. Init fixes the page's side, its position in the stack and its parent menu, and
 * sizes and places the rect. Before Init, no mesh is built. SetRotateValue turns the shared
 * page-turn value and the grabbed side into this page's own scroll and fade values, then marks the
 * graphic dirty. The next OnPopulateMesh passes these values to the selected animation, which
 * writes the vertices.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZombiepediaPageGraphics : Graphic {

    public const int Width = 194;
    public const int Height = 256;
    public const int PageWidth = Width;
    public const int PageHeight = Height;

    /// <summary>
    /// When this is null, the mainTexture getter falls back to Unity's built-in white texture.
    /// </summary>
    [SerializeField] private Texture customTexture;

    private bool inited;

    private ZombiepediaMenu.PageSideType pageSideType;
    private ZombiepediaMenu.PagePositionType positionType;

    private RectTransform mainRect;

    private float scrollValue;
    private float fadeValue;

    private Color fadeColor;

    /// <summary>
    /// These start at -float.MaxValue, so the first SetRotateValue call never matches them and
    /// always marks the graphic dirty.
    /// </summary>
    private float lastScrollValue = -float.MaxValue;
    private float lastFadeValue   = -float.MaxValue;

    private ZombiepediaMenu parentMenu;

    public override Texture mainTexture {
        get { return customTexture != null ? customTexture : s_WhiteTexture; }
    }

    public ZombiepediaMenu.PageSideType PageSide {
        get { return pageSideType; }
    }

    public bool OutsidePageAnimationMode { get; set; }

    public float HardFade { get; set; }

    private ZombiepediaAnimation Animation {
        // Selects one of four animations, depending on whether the page is flipping out of the
        // book and which side it is on.
        get {
            if (OutsidePageAnimationMode) {
                if (pageSideType == ZombiepediaMenu.PageSideType.Left) {
                    return parentMenu.AnimationFlipOutLeft;
                }

                return parentMenu.AnimationFlipOutRight;
            }

            if (pageSideType == ZombiepediaMenu.PageSideType.Left) {
                return parentMenu.AnimationFlipLeft;
            }

            return parentMenu.AnimationFlipRight;
        }
    }

    public void Init(ZombiepediaMenu parentMenu, ZombiepediaMenu.PageSideType pageSideType, ZombiepediaMenu.PagePositionType positionType) {
        if (inited) {
            throw new System.InvalidOperationException("Trying to init book graphic more than one time");
        }

        inited = true;

        this.pageSideType = pageSideType;
        this.positionType = positionType;
        this.parentMenu   = parentMenu;

        mainRect = (RectTransform) transform;

        mainRect.sizeDelta = new Vector2(Width, Height);
        mainRect.pivot     = new Vector2(0f, 0f);

        raycastTarget = false;

        // The pivot is at the bottom-left corner, so a left page is shifted left by its full
        // width. A right page starts 1 unit right of the parent origin.
        if (pageSideType == ZombiepediaMenu.PageSideType.Left) {
            mainRect.anchoredPosition = new Vector2(-Width, 0f);
        }

        if (pageSideType == ZombiepediaMenu.PageSideType.Right) {
            mainRect.anchoredPosition = new Vector2(1f, 0f);
        }

        // A negative HardFade means OnPopulateMesh uses the fade computed from fadeValue. Any
        // value of 0 or more overrides it.
        HardFade = -1f;
    }

    public void SetTexture(Texture t) {
        customTexture = t;
    }

    private float GetFadeValue() {
        float value = 0f;
        float min   = 0f;
        float max   = .6f;
        var   easer = Interpolate.EaseType.EaseInQuint;

        // Eases fadeValue, used as progress over a duration of 1, onto the range that starts at
        // min and spans max - min, using a quintic ease-in.
        value = Interpolate.Ease(easer)(min, max - min, fadeValue, 1f);

        return value;
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        if (!inited) {
            return;
        }

        var animation = Animation;

        if (HardFade < 0f) {
            animation.SetFade(GetFadeValue(), fadeColor);
        } else {
            animation.SetFade(HardFade, fadeColor);
        }

        animation.UpdateVerticies(vh, scrollValue, false);
    }

    /// <summary>
    /// Resets the fade to the default color and no fade, then applies the one rule that matches
    /// this page's position and side. Example: for a left front page with the left page grabbed and
    /// value -0.4, fadeValue becomes 0.6 in black, and the value is negated to a scroll of 0.4.
    /// </summary>
    public void SetRotateValue(float value, ZombiepediaMenu.PageSideType grabbedPage, bool filterUseless = false) {
        fadeValue = 0f;
        fadeColor = Colors.ZombiepediaFade;

        if (positionType == ZombiepediaMenu.PagePositionType.Front && pageSideType == ZombiepediaMenu.PageSideType.Right) {
            if (grabbedPage == ZombiepediaMenu.PageSideType.Left) {
                fadeValue = Mathf.Clamp(value, 0f, 1f);
            }

            if (grabbedPage == ZombiepediaMenu.PageSideType.Right) {
                fadeValue = Mathf.Clamp(1f - value, 0f, 1f);
                fadeColor = Color.black;
            }

            // A right front page stays fully open (scroll 1) unless it is the grabbed page itself.
            if (grabbedPage != ZombiepediaMenu.PageSideType.Right) {
                value = 1f;
            }
        }

        if (positionType == ZombiepediaMenu.PagePositionType.Front && pageSideType == ZombiepediaMenu.PageSideType.Left) {
            if (grabbedPage == ZombiepediaMenu.PageSideType.Right) {
                fadeValue = Mathf.Clamp(-value, 0f, 1f);
            }

            if (grabbedPage == ZombiepediaMenu.PageSideType.Left) {
                fadeValue = Mathf.Clamp(1f + value, 0f, 1f);
                fadeColor = Color.black;
            }

            if (grabbedPage != ZombiepediaMenu.PageSideType.Left) {
                value = -1f;
            }

            // Left pages receive negative turn values, so they are mirrored into the 0..1 scroll
            // range.
            value = -value;
        }

        if (positionType == ZombiepediaMenu.PagePositionType.Invisible && pageSideType == ZombiepediaMenu.PageSideType.Left) {
            if (grabbedPage == ZombiepediaMenu.PageSideType.Right) {
                fadeValue = Mathf.Clamp(1f + value, 0f, 1f);
                fadeColor = Color.black;
            }

            if (grabbedPage != ZombiepediaMenu.PageSideType.Right) {
                value = 0f;
            }

            value = -value;
        }

        if (positionType == ZombiepediaMenu.PagePositionType.Invisible && pageSideType == ZombiepediaMenu.PageSideType.Right) {
            if (grabbedPage == ZombiepediaMenu.PageSideType.Left) {
                fadeValue = Mathf.Clamp(1f - value, 0f, 1f);
                fadeColor = Color.black;
            }

            if (grabbedPage != ZombiepediaMenu.PageSideType.Left) {
                value = 0f;
            }
        }

        // Back pages always have a scroll of 1. They stay fully faded unless their own side is
        // grabbed. In that case the fade follows the turn value.
        if (positionType == ZombiepediaMenu.PagePositionType.Back && pageSideType == ZombiepediaMenu.PageSideType.Left) {
            if (grabbedPage == ZombiepediaMenu.PageSideType.Left) {
                fadeValue = Mathf.Clamp(-value, 0f, 1f);
            } else {
                fadeValue = 1f;
            }

            value = 1f;
        }

        if (positionType == ZombiepediaMenu.PagePositionType.Back && pageSideType == ZombiepediaMenu.PageSideType.Right) {
            if (grabbedPage == ZombiepediaMenu.PageSideType.Right) {
                fadeValue = Mathf.Clamp(value, 0f, 1f);
            } else {
                fadeValue = 1f;
            }

            value = 1f;
        }

        value = Mathf.Clamp(value, 0f, 1f);

        // With filterUseless set, the mesh is not rebuilt when neither the clamped scroll nor the
        // fade has changed.
        if (filterUseless && value == lastScrollValue && fadeValue == lastFadeValue) {
            return;
        }

        lastScrollValue = value;
        lastFadeValue = fadeValue;

        scrollValue = value;

        // Marks the graphic dirty so that Unity UI rebuilds it and OnPopulateMesh runs again with
        // the new values.
        SetAllDirty();
    }

}
