using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes the graphic on this object flash a few times, e.g. to point at something that changed.
/// Blinking again while a blink runs starts it over.
/// </summary>
public class Blinker : MonoBehaviour
{
    private const int BlinkCount = 3;
    private const float HalfPeriodSeconds = 0.1f;
    private const float DimAlpha = 0.2f;

    private Graphic graphic;
    private Coroutine coBlink;
    private float initialAlpha;

    public void Blink()
    {
        if (graphic == null)
        {
            graphic = GetComponent<Graphic>();
            if (graphic == null)
            {
                return;
            }
        }

        if (coBlink != null)
        {
            StopCoroutine(coBlink);
            SetAlpha(initialAlpha);
        }
        else
        {
            initialAlpha = graphic.color.a;
        }

        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        coBlink = StartCoroutine(CoBlink());
    }

    private IEnumerator CoBlink()
    {
        for (int i = 0; i < BlinkCount; i++)
        {
            SetAlpha(initialAlpha * DimAlpha);
            yield return new WaitForSecondsRealtime(HalfPeriodSeconds);
            SetAlpha(initialAlpha);
            yield return new WaitForSecondsRealtime(HalfPeriodSeconds);
        }
        coBlink = null;
    }

    private void SetAlpha(float alpha)
    {
        Color c = graphic.color;
        c.a = alpha;
        graphic.color = c;
    }

    private void OnDisable()
    {
        // A blink cut short by disabling leaves the graphic as it was before.
        if (coBlink != null && graphic != null)
        {
            coBlink = null;
            SetAlpha(initialAlpha);
        }
    }
}
