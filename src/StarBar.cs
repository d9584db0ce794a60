/*
 * Shows the player's total earned stars as text, taken from MissionsStorage. It refreshes when the
 * component is enabled and again each time the storage raises its total-changed event while the
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StarBar : MonoBehaviour 
{
    [SerializeField] private TextV2 stars;

    private void OnEnable()
    {
        // Refreshing before subscribing means changes made while the component was disabled still
        // show.
        UpdateBar();
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    }

    private void OnDisable()
    {
        // Unsubscribing here pairs with OnEnable, so repeated enable/disable never adds duplicate
        // handlers.
        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
    }

    private void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars)
    {
        UpdateBar();
    }

    private void UpdateBar()
    {
        stars.text = MissionsStorage.Instance.GetTotalEarnedStars().ToString();
    }
}
