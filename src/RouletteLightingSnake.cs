/*
 * Animates a "snake" along a lamp list. Its head index advances by the direction's integer value
 * once per stepTime, and its length grows by one every growStep steps. Render repaints the whole
 * list from the head backward on every step. Light and Dark modes show the snake as full or
 * inverted. Fade mode dims the three lamps behind the head and, once the length is capped at the
 * lamp count, counts extra growths in Overflow, raising OverflowEvent for each one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RouletteLightingSnake
{
    public const int ElementsFade = 3;
    private List<RouletteLamp> lamps;
    private int currentIndex;
    private int currentStep;
    private int size;
    private float currentTime;
    private RouletteLightingSnake.Mode currentMode;
    private float stepTime;
    private Roulette.Direction direction;
    private int growStep;

    /// <summary>
    /// Initialized with an empty handler, so raising the event with no subscribers does not throw.
    /// </summary>
    public event Action<RouletteLightingSnake> OverflowEvent = (RouletteLightingSnake a) => {};

    /// <summary>
    /// Number of growth steps after the snake already spans every lamp. Reset sets it to 0.
    /// </summary>
    public int Overflow { get; private set; }

    public RouletteLightingSnake Init(List<RouletteLamp> lamps)
    {
        this.lamps = lamps;
        return this;
    }

    public void Reset(
        int currentIndex,
        RouletteLightingSnake.Mode mode,
        float stepTime,
        Roulette.Direction direction,
        int growStep)
    {
        this.currentIndex = currentIndex;
        this.currentStep = 0;
        this.size = 1;
        this.currentTime = 0.0f;
        this.currentMode = mode;
        this.stepTime = stepTime;
        this.direction = direction;
        this.growStep = growStep;
        this.Overflow = 0;
        // Renders immediately, so the first frame already shows a one-lamp snake at the start
        // index.
        this.Render();
    }

    public float GetLightValue(bool isSnake, int indexLengthRelative, int lampIndex, RouletteLamp lamp)
    {
        switch (this.currentMode)
        {
            case RouletteLightingSnake.Mode.LightSnake:
                return isSnake ? 1f : 0.0f;
            case RouletteLightingSnake.Mode.DarkSnake:
                return isSnake ? 0.0f : 1f;
            case RouletteLightingSnake.Mode.FadeSnake:
                if (!isSnake)
                    return 0.0f;
                // Overflow blanks lamps from the head back. With Overflow 1, positions 0 and 1 go
                // dark and only position 2 stays lit at 1/3; with Overflow 2, all three are dark.
                if (this.Overflow != 0 && indexLengthRelative <= this.Overflow)
                    return 0.0f;
                // Fade values by position behind the head: 0 → 1, 1 → 2/3, 2 → 1/3, 3 and beyond →
                // 0.
                int num = 3 - indexLengthRelative;
                return num < 0 ? 0.0f : Mathf.InverseLerp(0.0f, (float) RouletteLightingSnake.ElementsFade, (float) num);
            default:
                throw new Exception("Unexpected mode: " + (object) this.currentMode);
        }
    }

    public bool IsInProgress()
    {
        if (this.currentMode == RouletteLightingSnake.Mode.FadeSnake)
            return this.Overflow < RouletteLightingSnake.ElementsFade;
        return this.size < this.lamps.Count;
    }

    public void OnFrameUpdate(float deltaTime)
    {
        this.currentTime += deltaTime;
        // At most one step is taken per call. Extra elapsed time is carried over by subtracting
        // stepTime rather than resetting the timer.
        if ((double) this.currentTime < (double) this.stepTime)
            return;
        this.currentTime -= this.stepTime;
        this.currentIndex += (int) this.direction;
        if (this.currentIndex >= this.lamps.Count)
            this.currentIndex = 0;
        if (this.currentIndex < 0)
            this.currentIndex = this.lamps.Count - 1;
        ++this.currentStep;
        if (this.currentStep >= this.growStep)
        {
            this.currentStep = 0;
            ++this.size;
            if (this.size > this.lamps.Count)
            {
                this.size = this.lamps.Count;
                ++this.Overflow;
                this.OverflowEvent(this);
            }
        }
        this.Render();
    }

    private void Render()
    {
        for (int indexLengthRelative = 0; indexLengthRelative < this.lamps.Count; ++indexLengthRelative)
        {
            bool flag = indexLengthRelative < this.size;
            // The lamp at position i lies i steps behind the head, against the travel direction.
            // GetIndex wraps by a single length, so it expects values within one lap either side.
            int index = this.GetIndex(this.currentIndex - (int) this.direction * indexLengthRelative, this.lamps.Count);
            float lightValue = this.GetLightValue(flag, indexLengthRelative, index, this.lamps[index]);
            this.lamps[index].Lighting = lightValue;
        }
    }

    private int GetIndex(int i, int length)
    {
        if (i < 0)
            return length + i;
        return i >= length ? i - length : i;
    }

    public enum Mode
    {
        LightSnake = 0,
        DarkSnake = 1,
        FadeSnake = 2,
    }
}
