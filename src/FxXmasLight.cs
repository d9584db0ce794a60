/*
 * Blinks a sprite forever: after each random wait of 1 to 5 seconds it fades the alpha over half a
 * second, alternating between 0 and 1.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxXmasLight : MonoBehaviour
{
    [SerializeField] private SpriteRenderer lightSprite;
    private int newAlpha = 1;

    private void Awake()
    {
        StartCoroutine(CoLight());
    }

    private IEnumerator CoLight()
    {
        while (true)
        {
            var timer = Random.Range(1f, 5f);
            // newAlpha starts at 1, so the first fade goes out.
            newAlpha = (newAlpha == 1) ? 0 : 1;

            yield return new WaitForSeconds(timer);
            DOTween.ToAlpha(() => lightSprite.color, x => lightSprite.color = x, newAlpha, 0.5f);
        }
    }
}
