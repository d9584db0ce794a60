/*
 * Runs the roulette's lamp animations as Unity coroutines hosted on the RouletteController, one
 * mode at a time. SwitchMode calls Clear to stop the running coroutine and disable rotation-driven
 * lighting, then starts the sequence for the new mode and stores its handle in sequence. Each
 * sequence drives helper animators (wings, snake, clock, rotation) that write Lighting values into
 * the controller's Lamps or SegmentsLamps lists, advancing them once per frame with
 * Time.deltaTime. Init must run before SwitchMode, since every mode reads RouletteController.
 * Dispose only calls Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;

public class RouletteLightingController : IDisposable
{
    public const float SnakeRewardStepTime = 0.05f;
    private const int WingsBL = 12; // 0x0000000c
    private const int WingsTL = 11; // 0x0000000B
    private const int WingsTR = 0;
    private const int WingsBR = 23; // 0x00000017
    /// <summary>
    /// Starts at the enum's default member, so a first SwitchMode request for that same member is
    /// ignored.
    /// </summary>
    private Roulette.Lighting currentMode;
    /// <summary>
    /// Handle of the running coroutine, kept so Clear can stop it; null when no coroutine is
    /// running.
    /// </summary>
    private Coroutine sequence;
    private RouletteLightingRotation lightingRotation;
    /// <summary>
    /// Brightness forced onto the winning segment lamp each frame of CoRotateLighting: it starts at
    /// 0.2 and is tweened to 1 on the snake's first overflow.
    /// </summary>
    private float rewardWinLighting;

    public RouletteController RouletteController { get; private set; }

    public void Init(RouletteController roulette)
    {
        // RouletteLightingRotation.Init only stores this controller, so it is fine to create the
        // helper before RouletteController is assigned; the helper reads RouletteController only
        // later.
        this.lightingRotation = new RouletteLightingRotation().Init(this);
        this.RouletteController = roulette;
        // Every wheel rotation change is forwarded to the rotation helper, which ignores it unless
        // its Enabled flag is set.
        this.RouletteController.RotationChanged += new Action(this.OnRotationChanged);
    }

    /// <summary>
    /// Loops until Clear stops it: wing sweeps on, then off, a blink, a light snake, then a dark
    /// snake, a blink, a clock pattern turned left and then right, with a blink after each turn.
    /// </summary>
    private System.Collections.IEnumerator CoInitial()
    {
        foreach (RouletteLamp segmentsLamp in RouletteController.SegmentsLamps)
            segmentsLamp.Lighting = 0.0f;
        while (true)
        {
            // New wing runners are made on each pass of the loop, so no state carries over between
            // cycles.
            RouletteLightingWings topMotion = new RouletteLightingWings().Init(this);
            RouletteLightingWings bottonMotion = new RouletteLightingWings().Init(this);
            SetupLamps(Roulette.Brightness.Off);
            // The literals 11 and 0 match WingsTL and WingsTR. The two runners light lamps outward
            // from the adjacent indices 11 and 12, moving in opposite directions.
            topMotion.Reset(11, 0, Roulette.Direction.Clockwise, 1f);
            bottonMotion.Reset(12, 23, Roulette.Direction.CounterClockwise, 1f);
            // Only the top runner's progress is checked, so both runners are stepped for as many
            // frames as the top one needs.
            while (topMotion.IsInProgress())
            {
                topMotion.OnFrameUpdate(Time.deltaTime);
                bottonMotion.OnFrameUpdate(Time.deltaTime);
                yield return (object) null;
            }
            yield return (object)new WaitForSeconds(RouletteLightingController.SnakeRewardStepTime);
            // The same paths are run in reverse with target 0, turning lamps off back toward the
            // starting indices.
            topMotion.Reset(0, WingsTL, Roulette.Direction.CounterClockwise, 0.0f);
            bottonMotion.Reset(WingsBR, WingsBL, Roulette.Direction.Clockwise, 0.0f);
            while (topMotion.IsInProgress())
            {
                topMotion.OnFrameUpdate(Time.deltaTime);
                bottonMotion.OnFrameUpdate(Time.deltaTime);
                yield return (object) null;
            }
            yield return (object)new WaitForSeconds(RouletteLightingController.SnakeRewardStepTime);
            // Yielding an IEnumerator makes Unity run the nested blink to completion before this
            // coroutine continues.
            yield return (object)BlinkFullHalfFull();
            RouletteLightingSnake snake = new RouletteLightingSnake().Init(this.RouletteController.Lamps);
            // The snake grows by one lamp every 4 steps of 0.03 s. With 24 lamps, for example,
            // growing from 1 to 24 takes 23 × 4 = 92 steps, about 2.8 s.
            snake.Reset(0, RouletteLightingSnake.Mode.LightSnake, 0.03f, Roulette.Direction.CounterClockwise, 4);
            while (snake.IsInProgress())
            {
                snake.OnFrameUpdate(Time.deltaTime);
                yield return (object) null;
            }
            snake.Reset(0, RouletteLightingSnake.Mode.DarkSnake, 0.03f, Roulette.Direction.CounterClockwise, 4);
            while (snake.IsInProgress())
            {
                snake.OnFrameUpdate(Time.deltaTime);
                yield return (object) null;
            }
            yield return (object) BlinkFullHalfFull();
            // The clock animator gets all lamps, the shared step time and a six-value pattern, and
            // is turned left and then right below.
            RouletteLightingClock clock1 = new RouletteLightingClock().Init(this.RouletteController.Lamps, RouletteLightingController.SnakeRewardStepTime, new float[6]
            {
                0.0f,
                0.0f,
                0.0f,
                1f,
                1f,
                1f
            });
            clock1.Rotate(RouletteLightingClock.Direction.Left);
            while (clock1.IsInProgress())
            {
                clock1.OnFrameUpdate(Time.deltaTime);
                yield return (object) null;
            }
            yield return (object) BlinkFullHalfFull();
            clock1.Rotate(RouletteLightingClock.Direction.Right);
            while (clock1.IsInProgress())
            {
                clock1.OnFrameUpdate(Time.deltaTime);
                yield return (object) null;
            }
            yield return (object) BlinkFullHalfFull();
        }
    }

    /// <summary>
    /// Takes 1.5 s in total: full, off, alternating, off, full, off, at 0.25 s each. It always
    /// leaves every lamp at Off.
    /// </summary>
    private System.Collections.IEnumerator BlinkFullHalfFull()
    {
        SetupLamps(Roulette.Brightness.Full);
        yield return (object)new WaitForSeconds(0.25f);
        SetupLamps(Roulette.Brightness.Off);
        yield return (object)new WaitForSeconds(0.25f);
        LampsOnePerOne();
        yield return (object)new WaitForSeconds(0.25f);
        SetupLamps(Roulette.Brightness.Off);
        yield return (object)new WaitForSeconds(0.25f);
        SetupLamps(Roulette.Brightness.Full);
        yield return (object)new WaitForSeconds(0.25f);
        SetupLamps(Roulette.Brightness.Off);
        yield return (object)new WaitForSeconds(0.25f);
    }

    /// <summary>
    /// Holds all lamps full for 0.5 s, then repeats a 1 s cycle (full, off, alternating, off) until
    /// Clear stops it.
    /// </summary>
    private System.Collections.IEnumerator CoReward()
    {
        SetupLamps(Roulette.Brightness.Full);
        yield return (object)new WaitForSeconds(0.5f);
        while (true)
        {
            SetupLamps(Roulette.Brightness.Full);
            yield return (object)new WaitForSeconds(0.25f);
            SetupLamps(Roulette.Brightness.Off);
            yield return (object)new WaitForSeconds(0.25f);
            LampsOnePerOne();
            yield return (object)new WaitForSeconds(0.25f);
            SetupLamps(Roulette.Brightness.Off);
            yield return (object)new WaitForSeconds(0.25f);
        }
    }

    private void OnOwerflowCoRewardSnake(RouletteLightingSnake lighting)
    {
        // Only the first overflow starts the tween. Later overflows leave rewardWinLighting alone,
        // so the tween runs once per snake.
        if (lighting.Overflow != 1)
            return;
        // The DOTween getter and setter let the tween move rewardWinLighting from its current
        // value to 1 over 0.1 s.
        DOTween.To((DOGetter<float>) (() => this.rewardWinLighting), (DOSetter<float>) (c => this.rewardWinLighting = c), 1f, 0.1f);
    }

    /// <summary>
    /// Enables rotation-driven lighting, then waits until 0.75 s before the wheel's stop-and-back
    /// easing ends. For example, with TimeStop 3 and TimeBack 1 it waits 3.25 s. It then plays the
    /// light sound and runs a fading snake out from the winning segment.
    /// </summary>
    private System.Collections.IEnumerator CoRotateLighting()
    {
        this.lightingRotation.Reset();
        this.lightingRotation.Enabled = true;
        float time = 0.75f;
        float num = this.RouletteController.AssetScriptable.RouletteEasing.TimeStop + this.RouletteController.AssetScriptable.RouletteEasing.TimeBack;
        yield return (object)new WaitForSeconds(num - time);
        SoundManager.Instance.TryPlayOn<SoundsRoulette>((Action<SoundsRoulette>) (m => m.PlayRouletteLight()));
        SetupLamps(Roulette.Brightness.Off);
        int id = RouletteManager.Instance.NextRewardIDToSegmentIndex();
        RouletteLightingSnake snake = new RouletteLightingSnake().Init(this.RouletteController.SegmentsLamps);
        snake.OverflowEvent += new Action<RouletteLightingSnake>(this.OnOwerflowCoRewardSnake);
        // The snake starts at the winning segment's index, so its bright head begins on the reward
        // lamp.
        snake.Reset(id, RouletteLightingSnake.Mode.FadeSnake, RouletteLightingController.SnakeRewardStepTime, Roulette.Direction.Clockwise, 1);
        bool inProgress = true;
        this.rewardWinLighting = 0.2f;
        while (inProgress)
        {
            snake.OnFrameUpdate(Time.deltaTime);
            // The progress flag is read after the update, so the winning lamp is still set once
            // more on the final frame before the loop exits.
            inProgress = snake.IsInProgress();
            // This is written after the snake renders, so the winning lamp shows rewardWinLighting
            // instead of the snake's fade value.
            this.RouletteController.SegmentsLamps[id].Lighting = this.rewardWinLighting;
            yield return (object) null;
        }
    }

    /// <summary>
    /// Runs the rotation helper once, synchronously, to set Lamps from the current rotation. It
    /// then disables the helper so later rotation events leave them unchanged. All segment lamps go
    /// dark except the next reward's segment, which is set to 1.
    /// </summary>
    private void RewardInitial()
    {
        this.lightingRotation.Enabled = true;
        this.lightingRotation.OnRotationChanged();
        this.lightingRotation.Enabled = false;
        foreach (RouletteLamp segmentsLamp in this.RouletteController.SegmentsLamps)
            segmentsLamp.Lighting = 0.0f;
        int index = RouletteManager.Instance.NextRewardIDToSegmentIndex();
        this.RouletteController.SegmentsLamps[index].Lighting = 1f;
    }

    private void Clear()
    {
        // Disabling the helper first stops rotation events from overwriting lamps once the new
        // mode takes over.
        this.lightingRotation.Enabled = false;
        if (this.sequence == null)
            return;
        this.RouletteController.StopCoroutine(this.sequence);
        this.sequence = (Coroutine) null;
    }

    public void SwitchMode(Roulette.Lighting newMode)
    {
        // Requesting the current mode does nothing and does not restart its coroutine.
        if (this.currentMode == newMode)
            return;
        this.Clear();
        switch (newMode)
        {
            case Roulette.Lighting.Initial:
                this.sequence = this.RouletteController.StartCoroutine(this.CoInitial());
                break;
            case Roulette.Lighting.Reward:
                this.sequence = this.RouletteController.StartCoroutine(this.CoReward());
                break;
            case Roulette.Lighting.Rotate:
                this.sequence = this.RouletteController.StartCoroutine(this.CoRotateLighting());
                break;
            case Roulette.Lighting.RewardInitial:
                this.RewardInitial();
                break;
            // Freeze only clears, so lamps keep whatever values they last had.
            case Roulette.Lighting.Freeze:
                break;
            default:
                // Clear has already run when this throws, and currentMode stays unchanged.
                throw new Exception("RouletteLightingController. Unexpected Lighting: " + (object) newMode);
        }
        this.currentMode = newMode;
    }

    private void OnRotationChanged() => this.lightingRotation.OnRotationChanged();

    private void SetupLamps(Roulette.Brightness brightness)
    {
        // Casts the Brightness enum value straight to a float, so the enum's numeric values are
        // used as lamp levels.
        foreach (RouletteLamp lamp in this.RouletteController.Lamps)
            ((RouletteLamp) lamp).Lighting = (float) brightness;
    }

    private void LampsOnePerOne()
    {
        for (int index = 0; index < this.RouletteController.Lamps.Count; ++index)
        {
            RouletteLamp lamp = this.RouletteController.Lamps[index];
            // Even-indexed lamps go dark and odd-indexed lamps go full: lamp 0 off, lamp 1 on, and
            // so on.
            if (index % 2 == 0)
                ((RouletteLamp) lamp).Lighting = 0.0f;
            else
                ((RouletteLamp) lamp).Lighting = 1f;
        }
    }

    public void Dispose() => this.Clear();
}
