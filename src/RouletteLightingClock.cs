/*
 * Runs a chasing-light pattern: a template of brightness values repeats along the lamp list and
 * shifts one place every tickTime while a tick budget lasts. Rotate starts a run of five template
 * cycles in a direction, and OnFrameUpdate must be fed the frame time to advance it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RouletteLightingClock
{
    public RouletteLightingClock Init(List<RouletteLamp> lamps, float tickTime, float[] template)
    {
        this.lamps = lamps;
        this.tickTime = tickTime;
        this.template = template;
        this.lampsInSegment = template.Length;
        this.lastLampIndex = this.lampsInSegment - 1;
        return this;
    }

    public void OnFrameUpdate(float dt)
    {
        if (!this.IsInProgress())
        {
            return;
        }
        this.currentTime += dt;
        if (this.currentTime >= this.tickTime)
        {
            // Subtracting keeps leftover time for the next tick; at most one tick happens per
            // frame.
            this.currentTime -= this.tickTime;
            // Direction values are -1, 0 and +1; the clock wraps to stay within 0..template length
            // - 1.
            this.clock += (int)this.currentDirection;
            if (this.clock > this.lastLampIndex)
            {
                this.clock = 0;
            }
            if (this.clock < 0)
            {
                this.clock = this.lastLampIndex;
            }
            this.ApplyClock();
            this.ticksLeft--;
        }
    }

    private void ResetClick()
    {
        this.ticksLeft = 0;
        this.clock = 0;
        this.currentTime = 0f;
        this.currentDirection = RouletteLightingClock.Direction.None;
    }

    public void Rotate(RouletteLightingClock.Direction direction)
    {
        this.ResetClick();
        // Five full template cycles: a 4-entry template gives 20 ticks.
        this.ticksLeft = this.template.Length * 5;
        this.currentDirection = direction;
    }

    public bool IsInProgress()
    {
        return this.ticksLeft > 0;
    }

    public void ApplyClock()
    {
        for (int i = 0; i < this.lamps.Count; i++)
        {
            RouletteLamp rouletteLamp = this.lamps[i];
            // Lamp i shows template[(i + clock) % length]. With length 3 and clock 1, lamp 0 gets
            // template[1] and lamp 2 gets template[0].
            int num = (i + this.clock) % this.lampsInSegment;
            rouletteLamp.Lighting=(this.template[num]);
        }
    }

    private List<RouletteLamp> lamps;

    private int clock;

    private int ticksLeft;

    private float currentTime;

    private RouletteLightingClock.Direction currentDirection;

    private float tickTime;

    private float[] template;

    private int lampsInSegment;

    private int lastLampIndex;

    public enum Direction
    {
        Left = -1,
        None,
        Right
    }
}
