/*
 * Keeps a row of buff buttons in step with the buff counts held by BuffManager and passes their
 * clicks on. CheckBuffButtons walks the storage. It spawns a button from the prefab for each buff
 * type that has stock but no button yet, updates the count on existing buttons and, when allowed,
 * destroys buttons whose count reached zero. It then hides the whole viewer when the summed counts
 * are zero. Each spawned button's BuffCalled goes through OnBuffCalled, which raises this class's
 * event again and, when ShowBalloons is set, moves the description balloon to the clicked button.
 * currentBalloon and lastClickedButtonForBalloon are set and cleared together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuffPanel_buttonsViewer : MonoBehaviour
{
    private const float FadeTime = 0.2f;

    [SerializeField] private HorizontalLayoutGroup buttonsHolder;
    [SerializeField] private BuffButton buffButtonPrefab;
    [SerializeField] private CanvasGroup barCanvas;

    private CommonMenu parent;

    /// <summary>
    /// Buttons made by CheckBuffButtons. There is at most one per buff type, because a type is
    /// looked up before a new button is made; removed entries are unsubscribed and destroyed.
    /// </summary>
    private List<BuffButton> buffButtons = new List<BuffButton>();

    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action<BuffButton> BuffCalled = (BuffButton a) => { };


    private BalloonMessage currentBalloon;
    /// <summary>
    /// The button whose balloon is on screen; clicking it again leaves the balloon open instead of
    /// spawning a new one.
    /// </summary>
    private BuffButton lastClickedButtonForBalloon;
    public bool ShowBalloons { get; set; }

    public List<BuffButton> Buttons => buffButtons;
    public CanvasGroup BarCanvas => barCanvas;
    public BuffButton BuffButtonPrefab => buffButtonPrefab;

    public void CheckBuffButtons(bool allowRemoveButtons = true)
    {
        foreach (var storageEntry in BuffManager.Instance.BuffStorage)
        {
            var buffType = storageEntry.Key;
            var buffCount = storageEntry.Value;
            var button = buffButtons.FirstOrDefault(c => (c.Type == buffType));
            if (button == null)
            {
                // A new button needs at least one of the buff, and in Rage mode only rage event
                // buffs get one. For example, a count of 0, or a non-rage buff in Rage mode, is
                // skipped.
                if (buffCount < 1 || (GameController.Settings.Mode == GameController.Mode.Rage && !BuffManager.IsRageEventBuff(buffType)))
                {
                    continue;
                }
                button = Instantiate(buffButtonPrefab);
                button.transform.SetParent(buttonsHolder.transform, false);
                button.Init(buffType, buffCount, parent);
                buffButtons.Add(button);
                button.gameObject.SetActive(true);
                button.BuffCalled += OnBuffCalled;
            }
            else
            {
                button.UpdateCount(buffCount);
                // With removal disallowed, a button whose count fell to 0 stays in the row showing
                // 0.
                if (!allowRemoveButtons || buffCount > 0)
                {
                    continue;
                }

                button.BuffCalled -= OnBuffCalled;
                buffButtons.Remove(button);
                Destroy(button.gameObject);
            }
        }

        // For example, storage counts of 0 and 0 sum to 0, so the viewer is switched off.
        gameObject.SetActive(BuffManager.Instance.BuffStorage.Sum(x => x.Value) > 0);
    }

    private void BalloonSpawn(BuffButton button)
    {
        if (lastClickedButtonForBalloon == button)
        {
            return;
        }
        var text = LocalizationManager.Instance.Get("buff.description." + button.Type);
        if (button.Type == BuffManager.Type.ImprovedGenerator)
        {
            var percentage = BuffManager.Instance.GetBuffRankDependentValue(BuffManager.Type.ImprovedGenerator, BuffManager.RankDependentType.Value);
            var waterCount = BattleParams.Instance.WaterBuffDropAmount;
            // The ImprovedGenerator description is a format string that takes the rounded rank
            // value as {0} and the water drop amount as {1}.
            text = string.Format(text, Mathf.RoundToInt(percentage), waterCount);
        }
        currentBalloon = MapController.Instance.BalloonMsgManager.SpawnBalloon(text, button.transform, Corners.CornerType.Top, true, button.BottomBalloonOffset);
        lastClickedButtonForBalloon = button;
        // Subscribing lets a close started by the balloon itself reset both tracking fields.
        currentBalloon.Closed += OnCurrentBalloonClosedByClick;
    }

    private void OnCurrentBalloonClosedByClick()
    {
        if (currentBalloon == null)
        {
            throw new Exception("Haven't ballon to close in enter the battle");
        }

        currentBalloon.Closed -= OnCurrentBalloonClosedByClick;
        currentBalloon = null;
        lastClickedButtonForBalloon = null;
    }

    public void BalloonClose()
    {
        if (currentBalloon == null)
        {
            return;
        }

        // Unsubscribing first means OnCurrentBalloonClosedByClick is not called for this close, so
        // the fields are cleared here instead.
        currentBalloon.Closed -= OnCurrentBalloonClosedByClick;
        currentBalloon.Close();
        currentBalloon = null;
        lastClickedButtonForBalloon = null;
    }

    public void Init(CommonMenu parent)
    {
        this.parent = parent;
    }

    private void OnBuffCalled(BuffButton button)
    {
        // The event is raised on every click, before the balloon checks run.
        BuffCalled(button);

        if (!ShowBalloons)
        {
            return;
        }

        if (lastClickedButtonForBalloon == button)
        {
            return;
        }

        BalloonClose();
        BalloonSpawn(button);
    }
}
