/*
 * A debug row that edits one quest reward as text and can grant it on the spot. Init shows the
 * reward's text form and wires three buttons. Plus parses the text, resolves and splits a copy,
 * and spawns a chest place on the HUD canvas that hands out the rewards. Panel reparses and raises
 * PanelClick, and minus raises RequireRemove. Every button then raises RequireSave so the owner
 * can persist the list.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DebugMenuRewardsPanel : MonoBehaviour
{
    [SerializeField]
    private InputField input;

    [SerializeField]
    Button buttonPlus;

    [SerializeField]
    Button buttonMinus;

    [SerializeField]
    Button buttonPanel;

    [SerializeField]
    ChestPlace chestPlacePrefab;

    public QuestReward Reward
    {
        get;
        set;
    }

    /// <summary>
    /// Events start with empty handlers, so Invoke works even when nobody has subscribed.
    /// </summary>
    public event Action<DebugMenuRewardsPanel> RequireRemove = a => { };
    public event Action RequireSave = () => { };

    public void Init(QuestReward r)
    {
        this.Reward = r;
        input.text = QuestRewardSaveToString.SaveToString(r);
        buttonPlus.onClick.AddListener(OnButtonPlusClick);
        buttonPanel.onClick.AddListener(OnButtonPanelClick);
        buttonMinus.onClick.AddListener(OnButtonMinusClick);
    }

    void OnButtonMinusClick()
    {
        RequireRemove.Invoke(this);
        RequireSave.Invoke();
    }

    void OnButtonPlusClick()
    {
        // Parse failures are reported through the warning message manager.
        Reward = QuestReward.Parse(input.text, msg => WarningMessageManager.Instance.ShowMessage(msg));
        var chestPlace = GameObject.Instantiate(chestPlacePrefab, MapController.Instance.CanvasHUD.transform,
            false);
        // Resolve runs on the clone, not on Reward itself.
        var reward = Reward.Clone();
        reward.Resolve(DropManager.RandomSeed.Common, null);
        var splittedRewards = QuestRewardSplit.Split(reward);
        // Subscribed before chests are spawned so the handler is in place when the last chest
        // opens.
        chestPlace.AllChestsOpened += () => StartCoroutine(AllOpened(chestPlace));
        chestPlace.Prepare();
        // With NoManualOpen set, chests skip manual opening and don't animate their move.
        chestPlace.AnimateChestsMove = !DebugMenuRewards.NoManualOpen;
        chestPlace.SkipManualOpen = DebugMenuRewards.NoManualOpen;
        chestPlace.GiveRewardAndSpawnChests(splittedRewards,
            RouletteRewardChestPlace.GetChestsPositions(splittedRewards.Count),
            DropManager.RandomSeed.Common);
        
        var image = input.gameObject.GetComponent<Image>();
        image.color = Color.white;
        // Yoyo with 2 loops fades to green over 0.15 s and back to white, 0.3 s in all, as a
        // success flash.
        image.DOColor(new Color32(187,211,141,255), 0.15f).SetLoops(2, LoopType.Yoyo);

        RequireSave.Invoke();
    }

    void OnButtonPanelClick()
    {
        Reward = QuestReward.Parse(input.text, msg => WarningMessageManager.Instance.ShowMessage(msg));
        PanelClick.Invoke(this);
        RequireSave.Invoke();
    }
    
    /// <summary>
    /// Runs as a coroutine on this panel: after a 0.5 s pause it sends every reward and then
    /// destroys the chest place.
    /// </summary>
    IEnumerator AllOpened(ChestPlace chestPlace)
    {
        yield return new WaitForSeconds(0.5f);
        chestPlace.SendAllRewards(true);
        Destroy(chestPlace.gameObject);
    }
        
    public event Action<DebugMenuRewardsPanel> PanelClick = panel=>{};
}
