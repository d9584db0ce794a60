/*
 * Shared roulette types: lighting and brightness modes, a spin direction whose values are signed,
 * the option bag handed to a reward controller, the reward controller contract, and the callback
 * type used to toggle a canvas fade.
 */
using System;
using UnityEngine;

public class Roulette
{
    public enum Lighting
    {
        None,
        Initial,
        Rotate,
        Reward,
        RewardInitial,
        Freeze
    }

    public enum Brightness
    {
        Off,
        Full
    }

    public enum Direction
    {
        Clockwise = -1,
        CounterClockwise = 1
    }

    public class RewardOptions
    {
        /// <summary>
        /// A delegate rather than a value, so the controller reads the reward current at call time.
        /// </summary>
        public Func<QuestReward> GetCurrentReward { get; set; }

        public RewardPanel Panel { get; set; }

        public JumpingAnimation Jumping { get; set; }

        public RouletteScriptable AssetScriptable { get; set; }

        public Transform MoneyExplosionHolder { get; set; }

        public Transform HolderChestPlace { get; set; }
    }

    public interface IRewardController
    {
        event Action ReadyToClaim;

        void Init(RewardOptions options, bool animate);

        void Clear();

        void Give();
    }

    public delegate void ToggleCanvasFadeDelegate(bool active);
}
