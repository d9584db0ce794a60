using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reached rank of a fighter on its upgrade card: the values the rank's items gave for the
/// three upgrade slots. In edit mode the slots take items again (ItemInserted / SlotCleared) and
/// the set button applies them. Panels come from UnitUpgradePanelPool, newest on top.
/// </summary>
public class UnitUpgradePanel : MonoBehaviour
{
    /// <summary>
    /// Height of one panel; a new panel pushes the others down by this much.
    /// </summary>
    private const float PanelHeight = 116.5f;

    [SerializeField]
    private Text levelText;

    [SerializeField]
    private List<Text> slotValueTexts = new List<Text>();

    [SerializeField]
    private Button editButton;

    [SerializeField]
    private Button setUpgradeButton;

    [SerializeField]
    private CanvasGroup canvasGroup;

    private Transform itemsTarget;
    private CreatureTemplate.CreatureType unitId;
    private Tween showTween;
    private Tween shiftTween;

    public event Action<UnitUpgradePanel> EditButtonClicked = delegate { };
    public event Action<UnitUpgradePanel> SetUpgradeButtonClicked = delegate { };
    public event Action ItemHasReachedPosition = delegate { };
    /// <summary>
    /// item, slot index, upgrade level of this panel.
    /// </summary>
    public event Action<CollectableItem, int, int> ItemInserted = delegate { };
    public event Action<int> SlotCleared = delegate { };

    public int Level { get; private set; }
    public bool IsEditMode { get; private set; }

    private void Awake()
    {
        if (editButton != null)
        {
            editButton.onClick.AddListener(OnEditButtonClicked);
        }
        if (setUpgradeButton != null)
        {
            setUpgradeButton.onClick.AddListener(OnSetUpgradeButtonClicked);
        }
    }

    public void Init(Transform itemsTarget, CreatureTemplate.CreatureType unitId, int level)
    {
        this.itemsTarget = itemsTarget;
        this.unitId = unitId;
        Level = level;
        IsEditMode = false;
        if (levelText != null)
        {
            levelText.text = level.ToString();
        }
        RefreshSlots();
    }

    /// <summary>
    /// Shows the values the unit's upgrade record holds for this rank.
    /// </summary>
    public void RefreshSlots()
    {
        var record = UnitUpgradeManager.Instance.GetRecord(unitId);
        var creature = UnitsManager.Instance.GetCreature(unitId);
        for (int i = 0; i < slotValueTexts.Count && i < UnitUpgradeManager.UpgradeSlotCount; i++)
        {
            if (slotValueTexts[i] == null)
            {
                continue;
            }
            var upgradeType = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);
            var value = record != null ? record.GetUpgrade(upgradeType, Level) : 0;
            slotValueTexts[i].text = value != 0 ? "+" + value : string.Empty;
        }
        if (setUpgradeButton != null)
        {
            setUpgradeButton.gameObject.SetActive(IsEditMode);
        }
    }

    /// <summary>
    /// An item put into slot slotIndex while editing; it flies to the unit (itemsTarget).
    /// </summary>
    public void InsertItem(CollectableItem item, int slotIndex)
    {
        if (!IsEditMode)
        {
            return;
        }
        ItemInserted(item, slotIndex, Level);
        ItemHasReachedPosition();
    }

    public void ClearSlot(int slotIndex)
    {
        if (!IsEditMode)
        {
            return;
        }
        SlotCleared(slotIndex);
    }

    public void CancelEditMode()
    {
        IsEditMode = false;
        RefreshSlots();
    }

    public void Show(float duration = 0f)
    {
        gameObject.SetActive(true);
        KillTween(ref showTween);
        if (canvasGroup == null)
        {
            return;
        }
        if (duration <= 0f)
        {
            canvasGroup.alpha = 1f;
        }
        else
        {
            showTween = canvasGroup.DOFade(1f, duration);
        }
    }

    public void Hide(float duration = 0f)
    {
        KillTween(ref showTween);
        if (duration <= 0f || canvasGroup == null)
        {
            gameObject.SetActive(false);
            return;
        }
        showTween = canvasGroup.DOFade(0f, duration).OnComplete(() => gameObject.SetActive(false));
    }

    /// <summary>
    /// Moves the panel down one place; a new panel (isNew) slides into the top place instead.
    /// </summary>
    public void Shift(float duration, bool isNew)
    {
        KillTween(ref shiftTween);
        var rectTransform = (RectTransform)transform;
        var target = rectTransform.anchoredPosition;
        if (isNew)
        {
            rectTransform.anchoredPosition = target + new Vector2(0f, PanelHeight);
        }
        else
        {
            target -= new Vector2(0f, PanelHeight);
        }
        shiftTween = rectTransform.DOAnchorPos(target, duration);
    }

    /// <summary>
    /// Called when the panel goes back to the pool, so a reused panel calls nobody from its last
    /// use.
    /// </summary>
    public void ClearEventSubscribers()
    {
        EditButtonClicked = delegate { };
        SetUpgradeButtonClicked = delegate { };
        ItemHasReachedPosition = delegate { };
        ItemInserted = delegate { };
        SlotCleared = delegate { };
        IsEditMode = false;
    }

    private void OnEditButtonClicked()
    {
        IsEditMode = true;
        RefreshSlots();
        EditButtonClicked(this);
    }

    private void OnSetUpgradeButtonClicked()
    {
        if (!IsEditMode)
        {
            return;
        }
        IsEditMode = false;
        SetUpgradeButtonClicked(this);
        RefreshSlots();
    }

    private static void KillTween(ref Tween tween)
    {
        if (tween != null)
        {
            tween.Kill();
            tween = null;
        }
    }

    private void OnDestroy()
    {
        KillTween(ref showTween);
        KillTween(ref shiftTween);
    }
}
