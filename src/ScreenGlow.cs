/*
 * Fades an edge glow image in and out, one coroutine at a time. SetActive picks the buff's colour
 * from the inspector list and starts a fade toward full or zero alpha. A fade out switches the
 * object off when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A glow around the screen's edges shown while a buff takes effect, tinted after the buff.
/// </summary>
public class ScreenGlow : MonoBehaviour
{
    [Serializable]
    public class BuffColor
    {
        public BuffManager.Type Buff;
        public Color Color = Color.white;
    }

    private const float FadeSeconds = 0.3f;

    [SerializeField] private Image glowImage;
    [SerializeField] private Color defaultColor = Color.white;
    [SerializeField] private List<BuffColor> buffColors = new List<BuffColor>();

    private Coroutine coFade;

    /// <summary>
    /// Fades the glow in with the colour of the buff, or out; a glow already fading turns around.
    /// </summary>
    public void SetActive(bool active, BuffManager.Type buff)
    {
        // Without an image there is nothing to fade, so the object is just switched on or off.
        if (glowImage == null)
        {
            gameObject.SetActive(active);
            return;
        }

        if (active)
        {
            gameObject.SetActive(true);
            Color color = GetColor(buff);
            // The current alpha is kept, so a fade already under way continues from where it is.
            color.a = glowImage.color.a;
            glowImage.color = color;
        }
        else if (!gameObject.activeInHierarchy)
        {
            // Coroutines can't start on an inactive object, and a hidden glow has nothing to fade
            // out.
            return;
        }

        if (coFade != null)
        {
            StopCoroutine(coFade);
        }
        coFade = StartCoroutine(CoFade(active ? 1f : 0f, !active));
    }

    private Color GetColor(BuffManager.Type buff)
    {
        foreach (BuffColor entry in buffColors)
        {
            if (entry.Buff == buff)
            {
                return entry.Color;
            }
        }
        // Buffs not in the list use defaultColor, and the first matching entry wins.
        return defaultColor;
    }

    private IEnumerator CoFade(float targetAlpha, bool deactivateAtEnd)
    {
        float startAlpha = glowImage.color.a;
        float time = 0f;
        while (time < FadeSeconds)
        {
            // Unscaled time keeps the fade running while the game's time scale is 0.
            time += Time.unscaledDeltaTime;
            SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, time / FadeSeconds));
            yield return null;
        }
        SetAlpha(targetAlpha);
        coFade = null;
        if (deactivateAtEnd)
        {
            gameObject.SetActive(false);
        }
    }

    private void SetAlpha(float alpha)
    {
        Color c = glowImage.color;
        c.a = alpha;
        glowImage.color = c;
    }
}
