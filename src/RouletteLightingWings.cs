/*
 * Sweeps a lit (or unlit) trail around the controller's Lamps, setting one more lamp to
 * targetValue every 0.05 s. It moves by the direction's integer value and wraps at either end of
 * the list. Reset sets the start lamp at once, and the run counts as finished when the current
 * index reaches stopIndex. A run whose start equals its stop is therefore finished immediately.
 */
using UnityEngine;

public class RouletteLightingWings
{
    public const float StepTime = 0.05f;
    private RouletteLightingController controller;
    private float currentStepTime;
    private int currentIndex;
    private int stopIndex;
    private Roulette.Direction direction;
    private float targetValue;

    public RouletteLightingWings Init(RouletteLightingController controller)
    {
        this.controller = controller;
        return this;
    }

    public void Reset(int from, int to, Roulette.Direction direction, float targetValue)
    {
        this.currentStepTime = 0.0f;
        this.currentIndex = from;
        this.stopIndex = to;
        this.direction = direction;
        this.targetValue = targetValue;
        this.controller.RouletteController.Lamps[this.currentIndex].Lighting = targetValue;
    }

    public bool IsInProgress() => this.currentIndex != this.stopIndex;

    public void OnFrameUpdate(float deltaTime)
    {
        this.currentStepTime += deltaTime;
        // Only one lamp is advanced per call. Leftover time is kept for the next frame.
        if ((double) this.currentStepTime < (double) RouletteLightingWings.StepTime)
            return;
        this.currentStepTime -= RouletteLightingWings.StepTime;
        this.currentIndex += (int) this.direction;
        if (this.currentIndex < 0)
            this.currentIndex = this.controller.RouletteController.Lamps.Count - 1;
        if (this.currentIndex >= this.controller.RouletteController.Lamps.Count)
            this.currentIndex = 0;
        this.controller.RouletteController.Lamps[this.currentIndex].Lighting = this.targetValue;
    }
}
