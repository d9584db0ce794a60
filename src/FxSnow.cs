using System;
using System.Collections;
using UnityEngine;

public class FxSnow : MonoBehaviour, IAoeEffectSubscriber
{
	[SerializeField] private ParticleSystem snowFlakes;
	[SerializeField] private ParticleSystem snowFog;
	[SerializeField] private ApplySpriteOffsetY offset;

	public void AoeSubscribe(AoeObject aoe)
	{
		offset.ApplyOffsetY();
		TimeSpan lifeTime;
		aoe.Template.Options.TryGetOption<TimeSpan>(Aoe.TemplateOption.VisualLifeTime, out lifeTime, TimeSpan.Zero, true);
		var fogWaitTime = (float)lifeTime.TotalSeconds - 3;
		var snowFlakesWaitTime = (float)lifeTime.TotalSeconds - 1;
		// Подняли над игроком
		if (GameController.Instance.Weather != null && GameController.Instance.Weather.SandEffect.IsEnabled)
		{
			SandEffect.MoveSmoke(snowFlakes);
			SandEffect.MoveSmoke(snowFog);
		}

		StartCoroutine(SpawnParticles(snowFlakesWaitTime, snowFlakes));
		StartCoroutine(SpawnParticles(fogWaitTime, snowFog));
	}

	private IEnumerator SpawnParticles(float waitSeconds, ParticleSystem system)
	{
		system.Play();
		yield return new WaitForSeconds(waitSeconds);
		system.Stop();
	}

#if UNITY_EDITOR
	[ContextMenu("Play Particles")]
	private void ShowFx()
	{
		var dummyAoeObject = new AoeObject();
		dummyAoeObject.Template = AoeTemplate.Get("aoe_giant_grenade");
		AoeSubscribe(dummyAoeObject);
	}
#endif
}
