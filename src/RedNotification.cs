/*
 * Badge whose label text can be read and set, and which can be moved under another object at a
 * given anchored position.
 */
using UnityEngine;

public class RedNotification : MonoBehaviour
{
  [SerializeField]
  private TextV2 label;
  [SerializeField]
  private RectTransform rect;

  public string Text
  {
    get
    {
      return this.label.text;
    }
    set
    {
      this.label.text = value;
    }
  }

  public void Attach(GameObject parent, float x, float y)
  {
    // Passing false keeps the local layout values instead of preserving the world position.
    this.rect.SetParent(parent.transform, false);
    this.rect.anchoredPosition = new Vector2(x, y);
  }
}
