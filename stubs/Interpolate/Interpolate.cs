// Stand-in for the Interpolate easing script (Unify community wiki): Interpolate.Ease(EaseType) with the standard easing curves, computed for real.
using System;

public class Interpolate
{
    public enum EaseType
    {
        Linear,
        EaseInQuad, EaseOutQuad, EaseInOutQuad,
        EaseInCubic, EaseOutCubic, EaseInOutCubic,
        EaseInQuart, EaseOutQuart, EaseInOutQuart,
        EaseInQuint, EaseOutQuint, EaseInOutQuint,
        EaseInSine, EaseOutSine, EaseInOutSine,
        EaseInExpo, EaseOutExpo, EaseInOutExpo,
        EaseInCirc, EaseOutCirc, EaseInOutCirc
    }

    /// <summary>Value at elapsedTime of a move from start by distance that lasts duration.</summary>
    public delegate float Function(float start, float distance, float elapsedTime, float duration);

    public static Function Ease(EaseType type)
    {
        switch (type)
        {
            case EaseType.Linear: return (s, d, t, dur) => s + d * P(t, dur);
            case EaseType.EaseInQuad: return (s, d, t, dur) => s + d * PowIn(P(t, dur), 2);
            case EaseType.EaseOutQuad: return (s, d, t, dur) => s + d * PowOut(P(t, dur), 2);
            case EaseType.EaseInOutQuad: return (s, d, t, dur) => s + d * PowInOut(P(t, dur), 2);
            case EaseType.EaseInCubic: return (s, d, t, dur) => s + d * PowIn(P(t, dur), 3);
            case EaseType.EaseOutCubic: return (s, d, t, dur) => s + d * PowOut(P(t, dur), 3);
            case EaseType.EaseInOutCubic: return (s, d, t, dur) => s + d * PowInOut(P(t, dur), 3);
            case EaseType.EaseInQuart: return (s, d, t, dur) => s + d * PowIn(P(t, dur), 4);
            case EaseType.EaseOutQuart: return (s, d, t, dur) => s + d * PowOut(P(t, dur), 4);
            case EaseType.EaseInOutQuart: return (s, d, t, dur) => s + d * PowInOut(P(t, dur), 4);
            case EaseType.EaseInQuint: return (s, d, t, dur) => s + d * PowIn(P(t, dur), 5);
            case EaseType.EaseOutQuint: return (s, d, t, dur) => s + d * PowOut(P(t, dur), 5);
            case EaseType.EaseInOutQuint: return (s, d, t, dur) => s + d * PowInOut(P(t, dur), 5);
            case EaseType.EaseInSine: return (s, d, t, dur) => s + d * (1f - (float)Math.Cos(P(t, dur) * Math.PI / 2));
            case EaseType.EaseOutSine: return (s, d, t, dur) => s + d * (float)Math.Sin(P(t, dur) * Math.PI / 2);
            case EaseType.EaseInOutSine: return (s, d, t, dur) => s + d * (float)(1 - Math.Cos(P(t, dur) * Math.PI)) / 2f;
            case EaseType.EaseInExpo: return (s, d, t, dur) => s + d * ExpoIn(P(t, dur));
            case EaseType.EaseOutExpo: return (s, d, t, dur) => s + d * (1f - ExpoIn(1f - P(t, dur)));
            case EaseType.EaseInOutExpo:
                return (s, d, t, dur) =>
                {
                    float p = P(t, dur);
                    return s + d * (p < 0.5f ? ExpoIn(p * 2) / 2f : 1f - ExpoIn((1f - p) * 2) / 2f);
                };
            case EaseType.EaseInCirc: return (s, d, t, dur) => s + d * CircIn(P(t, dur));
            case EaseType.EaseOutCirc: return (s, d, t, dur) => s + d * (1f - CircIn(1f - P(t, dur)));
            case EaseType.EaseInOutCirc:
                return (s, d, t, dur) =>
                {
                    float p = P(t, dur);
                    return s + d * (p < 0.5f ? CircIn(p * 2) / 2f : 1f - CircIn((1f - p) * 2) / 2f);
                };
            default: throw new ArgumentOutOfRangeException(nameof(type));
        }
    }

    /// <summary>Progress 0..1; time past the duration counts as the end, a zero duration as done.</summary>
    private static float P(float elapsed, float duration)
    {
        // A zero or negative duration counts as finished and a negative elapsed time as the start.
        // The wiki script clamps only times past the duration, so there a zero duration at time
        // zero divides 0 by 0 and gives NaN.
        if (duration <= 0f || elapsed >= duration) return 1f;
        if (elapsed <= 0f) return 0f;
        return elapsed / duration;
    }

    private static float PowIn(float p, int n) { return (float)Math.Pow(p, n); }
    private static float PowOut(float p, int n) { return 1f - (float)Math.Pow(1f - p, n); }
    private static float PowInOut(float p, int n) { return p < 0.5f ? PowIn(p * 2, n) / 2f : 1f - PowIn((1f - p) * 2, n) / 2f; }
    /// <summary>
    /// Zero progress gives exactly the start here. The wiki's 2^(10(p-1)) would leave an offset of
    /// about distance/1024 at zero progress.
    /// </summary>
    private static float ExpoIn(float p) { return p <= 0f ? 0f : (float)Math.Pow(2, 10 * (p - 1)); }
    private static float CircIn(float p) { return 1f - (float)Math.Sqrt(1 - p * p); }
}
