using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A grid that lays out its children from the last sibling to the first. Children added with
/// AddChildRenderOrderRightToLeft go first in the hierarchy but last in the grid, so each one is
/// drawn below the ones laid out before it.
/// </summary>
public class GridLayoutGroupReverse : GridLayoutGroup
{
    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        rectChildren.Reverse();
    }

    public void AddChildRenderOrderRightToLeft(RectTransform child)
    {
        child.SetParent(transform, false);
        child.SetAsFirstSibling();
        SetDirty();
    }
}
