/*
 * Animates one smoke puff: Init drifts it moveDistance in a random direction in the XZ plane,
 * fades it and spins its sprite half a turn over 2 seconds, then destroys it.
 */
using DG.Tweening;
using UnityEngine;

public class ShielderSmoke : MonoBehaviour
{
	[SerializeField] private SpriteRenderer spriteRenderer;
	
	public void Init(int moveDistance)
	{
		var angle = Random.Range(0f, 360f);
		// Rotating (moveDistance,0,0) around the Y axis keeps the offset at full length within the
		// XZ plane.
		var move = Quaternion.AngleAxis(angle, new Vector3(0, 1, 0)) * new Vector3(moveDistance, 0, 0);

		var pos = transform.localPosition + move;

		var seq = DOTween.Sequence();

		seq.Append(transform.DOLocalMove(pos, 2).SetEase(Ease.OutQuint));
		seq.Insert(0, DOTween.ToAlpha(() => spriteRenderer.color, c => spriteRenderer.color = c, 0f, 2));

		spriteRenderer.transform.Rotate(new Vector3(0, 0, 1), Random.Range(0f, 360f), Space.Self);

		var vec = new Vector3(0f, 0f, Random.Range(0, 2) != 0 ? -180f : 180f);
		seq.Insert(0, spriteRenderer.transform.DORotate(vec, 2f, RotateMode.LocalAxisAdd)
			.SetEase(Ease.OutQuint));

		seq.OnComplete(() => Destroy(gameObject));
	}
}
