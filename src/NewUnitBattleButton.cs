using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Appears in battle when units new to the zombiepedia show up; each tap presents the photo of the
/// next one, and the button hides once all were seen.
/// </summary>
public class NewUnitBattleButton : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TextV2 countText;

    private readonly Queue<CreatureTemplate.CreatureType> unitsToPresent = new Queue<CreatureTemplate.CreatureType>();

    private void Awake()
    {
        if (button != null)
        {
            button.onClick.AddListener(OnClick);
        }
        Refresh();
    }

    private void OnDestroy()
    {
        if (button != null)
        {
            button.onClick.RemoveListener(OnClick);
        }
    }

    /// <summary>
    /// Queues the unit once; the button shows while the queue is not empty.
    /// </summary>
    public void AddUnitToPresent(CreatureTemplate.CreatureType unitId)
    {
        if (unitsToPresent.Contains(unitId))
        {
            return;
        }
        unitsToPresent.Enqueue(unitId);
        Refresh();
    }

    private void OnClick()
    {
        if (unitsToPresent.Count == 0)
        {
            return;
        }
        CreatureTemplate.CreatureType unit = unitsToPresent.Dequeue();
        Refresh();
        // Initialized before Present activates it: its OnEnable builds from what Init set.
        MenuManager.Instance.GetMenu<NewUnitFotoMenu>().Init(unit);
        MenuManager.Instance.Present<NewUnitFotoMenu>();
    }

    private void Refresh()
    {
        gameObject.SetActive(unitsToPresent.Count > 0);
        if (countText != null)
        {
            countText.text = unitsToPresent.Count.ToString();
        }
    }
}
