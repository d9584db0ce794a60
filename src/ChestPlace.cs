using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Shows rewards as chests: the rewards are given (stashed for the flying animation) when the
/// chests spawn, each chest opens on a tap (or all at once with SkipManualOpen), and
/// SendAllRewards flies the opened chests' rewards to the counters.
/// </summary>
public class ChestPlace : MonoBehaviour
{
    private const float ChestMoveDurationSec = 0.3f;

    [SerializeField]
    private Button chestPrefab;

    private readonly List<Chest> chests = new List<Chest>();

    private class Chest
    {
        public QuestReward Reward;
        public Button Button;
        public bool IsOpened;
        public bool IsSent;
    }

    public event Action AllChestsOpened = delegate { };

    /// <summary>
    /// Chests fly from the centre to their places instead of appearing there.
    /// </summary>
    public bool AnimateChestsMove { get; set; }

    /// <summary>
    /// Opens every chest at once, without waiting for taps.
    /// </summary>
    public bool SkipManualOpen { get; set; }

    public bool DidOpenAllChests { get; private set; }

    public static Vector3[] GetChestPositions(int count)
    {
        return RouletteRewardChestPlace.GetChestsPositions(count);
    }

    /// <summary>
    /// Removes the chests of an earlier use.
    /// </summary>
    public void Prepare()
    {
        foreach (var chest in chests)
        {
            if (chest.Button != null)
            {
                Destroy(chest.Button.gameObject);
            }
        }
        chests.Clear();
        DidOpenAllChests = false;
    }

    /// <summary>
    /// Gives each reward and puts one chest per reward at the given positions (local to this
    /// place). There must be a position for every reward.
    /// </summary>
    public void GiveRewardAndSpawnChests(List<QuestReward> rewards, Vector3[] positions, DropManager.RandomSeed seed)
    {
        if (positions.Length < rewards.Count)
        {
            throw new ArgumentException("ChestPlace: " + rewards.Count + " rewards, but " + positions.Length + " positions");
        }

        for (int i = 0; i < rewards.Count; i++)
        {
            var reward = rewards[i];
            reward.Give(true, true, seed);

            var chest = new Chest { Reward = reward };
            if (chestPrefab != null)
            {
                chest.Button = Instantiate(chestPrefab, transform, false);
                var target = positions[i];
                if (AnimateChestsMove)
                {
                    chest.Button.transform.localPosition = Vector3.zero;
                    chest.Button.transform.DOLocalMove(target, ChestMoveDurationSec);
                }
                else
                {
                    chest.Button.transform.localPosition = target;
                }
                var index = i;
                chest.Button.onClick.AddListener(() => OpenChest(index));
            }
            chests.Add(chest);
        }

        if (SkipManualOpen || chestPrefab == null)
        {
            for (int i = 0; i < chests.Count; i++)
            {
                OpenChest(i);
            }
        }
        CheckAllOpened();
    }

    public void OpenChest(int index)
    {
        var chest = chests[index];
        if (chest.IsOpened)
        {
            return;
        }
        chest.IsOpened = true;
        if (chest.Button != null)
        {
            chest.Button.interactable = false;
        }
        CheckAllOpened();
    }

    /// <summary>
    /// Flies the rewards of the opened chests that were not sent yet; fromChests starts each
    /// flight at its chest, otherwise at this place.
    /// </summary>
    public void SendAllRewards(bool fromChests)
    {
        foreach (var chest in chests)
        {
            if (!chest.IsOpened || chest.IsSent)
            {
                continue;
            }
            chest.IsSent = true;

            // AnimateReward has no start of its own: without one its experience and stamina flights fail.
            var start = fromChests && chest.Button != null ? chest.Button.transform.position : transform.position;
            Game.Instance.FlyingRewardAnimator.AnimateReward(chest.Reward,
                (rewardType, positions) => positions.StartPosition = new FlyingMoney.AnimPosition(start, null));
        }
    }

    private void CheckAllOpened()
    {
        if (DidOpenAllChests || chests.Count == 0)
        {
            return;
        }
        foreach (var chest in chests)
        {
            if (!chest.IsOpened)
            {
                return;
            }
        }
        DidOpenAllChests = true;
        AllChestsOpened();
    }
}
