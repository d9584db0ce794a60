/*
 * A simple overlay that blocks input when its GameObject is active and carries settable text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIBlocker : MonoBehaviour
{
    public string Text { set { text.text = value; } }
    [SerializeField] private TextV2 text;

    public void SetBlocked(bool isBlocked)
    {
        gameObject.SetActive(isBlocked);
        // Moving it to the last sibling draws it over the other children of its parent, so it
        // covers them.
        if (isBlocked)
            transform.SetAsLastSibling();
    }
}
