/*
 * Treats the children of this transform as mutually exclusive sections, selected by index.
 */
using UnityEngine;

public class SectionSelector : MonoBehaviour
{
  public int ActiveSectionIndex
  {
    get
    {
      // Returns the first active child's index, or -1 when none is active or the selector is
      // inactive in the hierarchy.
      if (this.transform.gameObject.activeInHierarchy)
      {
        for (int index = 0; index < this.transform.childCount; ++index)
        {
          if (this.transform.GetChild(index).gameObject.activeSelf)
            return index;
        }
      }
      return -1;
    }
    set
    {
      // Ignored while the component is disabled or when the index is not below the child count; a
      // negative index hides every child.
      if (!this.enabled || value >= this.transform.childCount)
        return;
      for (int index = 0; index < this.transform.childCount; ++index)
        this.transform.GetChild(index).gameObject.SetActive(index == value);
    }
  }

  private void OnEnable()
  {
  }
}
