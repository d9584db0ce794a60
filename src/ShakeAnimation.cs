using DG.Tweening;
using UnityEngine;

/// <summary>
/// Shakes a transform around a rest position and puts it back there, e.g. a menu when a star or a
/// big reward lands. A new shake stops the previous one first.
/// </summary>
public class ShakeAnimation
{
    private const int Steps = 6;
    private const float StepSeconds = 0.04f;
    private const float PixelsPerStrength = 3f;

    private Sequence sequence;

    /// <summary>
    /// Strength scales the distance: each step moves at most strength * 3 units, less towards the
    /// end.
    /// </summary>
    public void Shake(Transform target, Vector3 restLocalPosition, int strength = 2)
    {
        if (sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }
        if (target == null)
        {
            return;
        }

        target.localPosition = restLocalPosition;
        Sequence s = DOTween.Sequence();
        float amplitude = strength * PixelsPerStrength;
        for (int i = 0; i < Steps; i++)
        {
            float damping = 1f - (float)i / Steps;
            Vector2 offset = Random.insideUnitCircle.normalized * amplitude * damping;
            s.Append(target.DOLocalMove(restLocalPosition + new Vector3(offset.x, offset.y, 0f), StepSeconds));
        }
        s.Append(target.DOLocalMove(restLocalPosition, StepSeconds));
        s.OnKill(() =>
        {
            if (target != null)
            {
                target.localPosition = restLocalPosition;
            }
            if (sequence == s)
            {
                sequence = null;
            }
        });
        sequence = s;
    }
}
