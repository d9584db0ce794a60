/*
 * Plays a one-shot burst on its sprite: over 0.6 seconds it grows from 0.1 to 1.2 scale while
 * fading out, then destroys itself.
 */
using DG.Tweening;
using UnityEngine;

public class FxPsyDisplacementExplosion : MonoBehaviour
{
	[SerializeField] private SpriteRenderer sprite;
	private static readonly Vector3 InitialScale = new Vector3(0.1f, 0.1f, 1);
	private static readonly Vector3 MaxScale = new Vector3(1.2f, 1.2f, 1f);

	private void Start()
	{
		sprite.transform.localScale = InitialScale;

		var sequence = DOTween.Sequence();

		// Both tweens are inserted at time 0 so they run together.
		sequence.Insert(0f, DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, 0f, 0.6f).SetEase(Ease.InOutQuad));
		sequence.Insert(0f, sprite.transform.DOScale(MaxScale, 0.6f).SetEase(Ease.OutExpo));
		sequence.OnComplete(() => Destroy(gameObject));
	}
}
