/*
 * Fades a light sprite's alpha to zero over 0.3 seconds when Hide is called.
 */
using DG.Tweening;
using UnityEngine;

public class FxRotatingLight : MonoBehaviour
{
	[SerializeField] private SpriteRenderer lightRender;

	public SpriteRenderer LightRender
	{
		get
		{
			return lightRender;
		}
	}

	private Tween hideTween;
	
	public void Hide()
	{
		// Any earlier hide tween is passed to KillAndNull before a new one starts, and OnKill
		// clears the field.
		TweenUtils.KillAndNull(ref hideTween, false);
		var targetColor = Colors.ChangeAlpha(lightRender.color, 0);
		
		hideTween = DOTween.To(
				() => lightRender.color,
				c => lightRender.color = c,
				targetColor,
				.3f)
			.OnKill(()=>{ hideTween = null;});
	}
	
	private void OnDestroy()
	{
		TweenUtils.KillAndNull(ref hideTween, false);
	}
}
