/*
 * Stores a settable tier ID and exposes the panel's inspector-assigned title, background and
 * scroll view to other code.
 */
using UnityEngine;
using UnityEngine.UI;


public class DebugDiscountsTierPanel : MonoBehaviour
{
    [SerializeField] private Text title;
    [SerializeField] private ScrollRect scroll;
    [SerializeField] private RawImage bg;

    public int TierID { get; set; }
    public ScrollRect Scroll => scroll;
    public Text Title => title;
    public RawImage Bg => bg;
}
