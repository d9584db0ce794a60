/*
 * Cycles a hue shader among four fixed hue offsets. Awake picks a random starting hue. While the
 * object is enabled, a coroutine waits half a second, picks one of the other three hues at random
 * and tweens to it over half a second.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class WeeklyEventMenuLight : MonoBehaviour
{
    [SerializeField]
    private HueShader twinkle;
    private int[] colors = new [] { -120, 0, 25, 120 };
    private int currentColor;
    private IEnumerator coMain;

    private void Awake()
    {
        // The integer Range excludes its upper bound, so the index is 0..3.
        currentColor = colors[UnityEngine.Random.Range(0, 4)];
        twinkle.HueDegrees = currentColor;
    }

    private void OnEnable()
    {
        coMain = CoChangeLightColor();
        StartCoroutine(coMain);
    }

    private void OnDisable()
    {
        if (coMain != null)
        {
            StopCoroutine(coMain);
            coMain = null;
        }
    }

    private IEnumerator CoChangeLightColor()
    {
        while (this != null)
        {
            yield return new WaitForSeconds(0.5f);
            var except = new List<int>();
            foreach (var color in colors)
            {
                if (color != currentColor)
                {
                    except.Add(color);
                }
            }
            // The four hues are distinct and currentColor is one of them, so except holds three
            // values and the index 0..2 always falls within it.
            currentColor = except.ElementAt(UnityEngine.Random.Range(0, 3));
            ChangeLightColor(currentColor, 0.5f);
        }
    }

    /// <summary>
    /// Tweens HueDegrees from its present value to the target through a getter and setter, so the
    /// hue changes gradually instead of jumping.
    /// </summary>
    private void ChangeLightColor(float value, float duration)
    {
        DOTween.To(
            () => twinkle.HueDegrees,
            x => twinkle.HueDegrees = x,
            value,
            duration);
    }
}
