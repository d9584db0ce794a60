// Stand-in for DOTween (DG.Tweening.Core.Easing): the standard easing equations; the Flash family runs linear.
using System;
using UnityEngine;

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        const float PiOver2 = (float)(Math.PI * 0.5);
        const float TwoPi = (float)(Math.PI * 2);

        /// <summary>Eased fraction 0..1 (may overshoot for Back/Elastic) for a time within a duration.</summary>
        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (duration <= 0f) return 1f;
            if (customEase != null) return customEase(time, duration, overshootOrAmplitude, period);
            float t = Mathf.Clamp01(time / duration);
            return Evaluate(easeType, t, overshootOrAmplitude, period);
        }

        public static float Evaluate(Ease ease, float t, float overshoot, float period)
        {
            // A zero overshoot for the Back eases becomes 1.70158 in this stub; DOTween uses the
            // value as given, so there a zero overshoot turns InBack into a plain cubic.
            if (overshoot == 0f && (ease == Ease.InBack || ease == Ease.OutBack || ease == Ease.InOutBack)) overshoot = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * PiOver2);
                case Ease.OutSine: return (float)Math.Sin(t * PiOver2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return 1f + u * u * u * u * u; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutCirc: { float u = t - 1f; return (float)Math.Sqrt(Math.Max(0f, 1f - u * u)); }
                case Ease.InOutCirc:
                    if (t < 0.5f) return 0.5f * (1f - (float)Math.Sqrt(Math.Max(0f, 1f - 4f * t * t)));
                    { float u = 2f * t - 2f; return 0.5f * ((float)Math.Sqrt(Math.Max(0f, 1f - u * u)) + 1f); }
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.InOutBack:
                    {
                        float s = overshoot * 1.525f;
                        if (t < 0.5f) { float u = 2f * t; return 0.5f * (u * u * ((s + 1f) * u - s)); }
                        float w = 2f * t - 2f;
                        return 0.5f * (w * w * ((s + 1f) * w + s) + 2f);
                    }
                case Ease.InElastic: return ElasticIn(t, overshoot, period);
                case Ease.OutElastic: return 1f - ElasticIn(1f - t, overshoot, period);
                case Ease.InOutElastic:
                    return t < 0.5f ? 0.5f * ElasticIn(2f * t, overshoot, period == 0 ? 0.45f : period) : 0.5f * (2f - ElasticIn(2f - 2f * t, overshoot, period == 0 ? 0.45f : period));
                case Ease.InBounce: return 1f - BounceOut(1f - t);
                case Ease.OutBounce: return BounceOut(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - BounceOut(1f - 2f * t)) : 0.5f * BounceOut(2f * t - 1f) + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                // DOTween uses overshoot as the number of flashes and period as how the flashes
                // weaken over time for these four eases; this stub ignores both.
                case Ease.Flash:
                case Ease.InFlash:
                case Ease.OutFlash:
                case Ease.InOutFlash:
                    return t;
                default: return -t * (t - 2f); // Unset: OutQuad, the default ease
            }
        }

        static float ElasticIn(float t, float amplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            if (period == 0f) period = 0.3f;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            }
            float u = t - 1f;
            return -(amplitude * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s) * TwoPi / period));
        }

        static float BounceOut(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
