using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pointer triangles of a balloon or popup: one per side, of which only the chosen one shows.
/// Init also aligns the popup's content so that it hangs away from the pointer.
/// </summary>
public class Corners : MonoBehaviour
{
    /// <summary>
    /// The side of the content the pointer sits on, e.g. Bottom for a balloon above its target.
    /// </summary>
    public enum CornerType
    {
        Bottom,
        Top,
        Right,
        Left
    }

    [SerializeField] private RectTransform cornerBottom;
    [SerializeField] private RectTransform cornerTop;
    [SerializeField] private RectTransform cornerRight;
    [SerializeField] private RectTransform cornerLeft;

    private Vector2 activeCornerBasePosition;

    public CornerType ActiveCornerType { get; private set; }

    public RectTransform ActiveCorner { get; private set; }

    /// <summary>
    /// Shows the pointer of the side and aligns the layout group's content away from it. With
    /// changePivot the group's pivot also moves to that side, so the content grows away from the
    /// pointer. With hideByAlpha the other pointers turn transparent but keep their place in the
    /// layout; otherwise they are switched off.
    /// </summary>
    public void Init(CornerType cornerType, HorizontalOrVerticalLayoutGroup layoutGroup, bool needBlock, bool isAlpha)
    {
        ActiveCornerType = cornerType;
        ActiveCorner = GetCorner(cornerType);

        foreach (CornerType type in new[] { CornerType.Bottom, CornerType.Top, CornerType.Right, CornerType.Left })
        {
            RectTransform corner = GetCorner(type);
            if (corner == null)
            {
                continue;
            }
            bool active = type == cornerType;
            if (isAlpha)
            {
                corner.gameObject.SetActive(true);
                foreach (Graphic graphic in corner.GetComponentsInChildren<Graphic>(true))
                {
                    Color c = graphic.color;
                    c.a = active ? 1f : 0f;
                    graphic.color = c;
                }
            }
            else
            {
                corner.gameObject.SetActive(active);
            }
        }

        if (ActiveCorner != null)
        {
            activeCornerBasePosition = ActiveCorner.anchoredPosition;
        }

        if (layoutGroup != null)
        {
            layoutGroup.childAlignment = GetAlignment(cornerType);
            if (needBlock)
            {
                var groupTransform = (RectTransform)layoutGroup.transform;
                groupTransform.pivot = GetPivot(cornerType);
            }
        }
    }

    /// <summary>
    /// Moves the pointer by the offset from where Init left it.
    /// </summary>
    public void SetAnchoredOffset(Vector2 offset)
    {
        if (ActiveCorner != null)
        {
            ActiveCorner.anchoredPosition = activeCornerBasePosition + offset;
        }
    }

    private RectTransform GetCorner(CornerType type)
    {
        switch (type)
        {
            case CornerType.Bottom:
                return cornerBottom;
            case CornerType.Top:
                return cornerTop;
            case CornerType.Right:
                return cornerRight;
            default:
                return cornerLeft;
        }
    }

    private static TextAnchor GetAlignment(CornerType type)
    {
        switch (type)
        {
            case CornerType.Bottom:
                return TextAnchor.LowerCenter;
            case CornerType.Top:
                return TextAnchor.UpperCenter;
            case CornerType.Right:
                return TextAnchor.MiddleRight;
            default:
                return TextAnchor.MiddleLeft;
        }
    }

    private static Vector2 GetPivot(CornerType type)
    {
        switch (type)
        {
            case CornerType.Bottom:
                return new Vector2(0.5f, 0f);
            case CornerType.Top:
                return new Vector2(0.5f, 1f);
            case CornerType.Right:
                return new Vector2(1f, 0.5f);
            default:
                return new Vector2(0f, 0.5f);
        }
    }
}
