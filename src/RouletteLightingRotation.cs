/*
 * Maps the wheel's SegmentsRotation to lamp brightness, with even and odd lamps in opposite phase,
 * while its Enabled flag is set. Reset records a starting rotation and sets delta to
 * float.MaxValue, so the first change always replaces it. Delta keeps the smallest change seen
 * since Reset, and once it drops below 1 it dims every lamp proportionally.
 */
using UnityEngine;

public class RouletteLightingRotation
{
    private RouletteLightingController controller;
    private float delta;
    private float lastRotation;

    public bool Enabled { get; set; }

    public RouletteLightingRotation Init(RouletteLightingController controller)
    {
        this.controller = controller;
        return this;
    }

    public void Reset()
    {
        this.delta = float.MaxValue;
        this.lastRotation = this.controller.RouletteController.SegmentsRotation;
    }

    private float GetAngleDelta(float value1, float value2)
    {
        return Mathf.Min(Mathf.Abs(value1 - value2), Mathf.Abs(value1 + 360f - value1));
    }

    public void OnRotationChanged()
    {
        if (!this.Enabled)
            return;
        float angleDelta = this.GetAngleDelta(this.lastRotation, this.controller.RouletteController.SegmentsRotation);
        if ((double) angleDelta < (double) this.delta)
            this.delta = angleDelta;
        this.lastRotation = this.controller.RouletteController.SegmentsRotation;
        // The rotation is clamped to 0–360 and mapped to −1…1. At 90°, for example, this gives
        // 0.25, then −0.5, so even and odd lamps both get 0.5. At 0°, even lamps get 1 and odd
        // lamps get 0.
        float num1 = Mathf.InverseLerp(0.0f, 360f, this.controller.RouletteController.SegmentsRotation);
        float num2 = Mathf.Lerp(-1f, 1f, num1);
        float num3 = Mathf.Abs(num2);
        for (int index = 0; index < this.controller.RouletteController.Lamps.Count; ++index)
        {
            RouletteLamp lamp = this.controller.RouletteController.Lamps[index];
            float num4 = 0.0f;
            if (index % 2 == 0)
                num4 = Mathf.Abs(num2);
            else
                num4 = 1f - Mathf.Abs(num2);
            // For example, a delta of 0.5 halves every lamp's value.
            if ((double) this.delta < 1.0)
                num4 *= this.delta;
            lamp.Lighting = num4;
        }
    }
}
