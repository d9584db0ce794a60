/*
 * A dropped medkit that, after its drop animation ends (or at once when SkipStartAnimation is
 * set), registers itself and fires a series of heal explosions before removing itself. CoMain
 * reads the count and delay from BattleParams, spawns one HealExplosion per iteration and waits
 * the delay between them on fixed updates. Each finished explosion fades in the green zone. After
 * the last one, the particles wind down, the zone fades out, and the medkit unregisters and
 * destroys itself. The entry in UnitRegister.Medkits is what MedicBehaviour scans to refuse a
 * second medkit nearby.
 */
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class MedkitBehaviour : MonoBehaviour
{	
	private const float GreenZoneFadeInTime = 0.8f;
	private const float GreenZoneFadeOutTime = 0.8f;

	[SerializeField] 
	private Animator startAnimation;

	[SerializeField] 
	private HealExplosion explosion;

	[SerializeField] 
	private ApplySpriteOffsetY spriteContainer;

	[SerializeField] 
	private SpriteRenderer greenZone;

	private ParticleSystem particles;	
	private Tween greenZoneTween;
	private FxEmitRateController particlesControler = new FxEmitRateController();

	public bool SkipStartAnimation { get; set; }
	public UnitTeam TeamForHealing { get; set; }
    
	public Vector2 XZ
	{
		get
		{
			var pos = transform.position;
			return new Vector2(pos.x, pos.z);
		}
		set
		{
			var pos = transform.position;
			pos.x = value.x;
			pos.z = value.y;
			transform.position = pos;
		}
	}

	private void Awake()
	{		
		// The particles are parented under the sprite container so they follow its offset, and
		// they stay stopped until CoMain starts emission.
		particles = Instantiate(GameController.Instance.BattleEffects.HealParticles, spriteContainer.transform, false);
		particles.transform.localPosition = Vector3.zero;
		var shape = particles.shape;
		shape.scale = new Vector3(128, 120, 30);
		var texureSheetAnimation = particles.textureSheetAnimation;
		texureSheetAnimation.frameOverTime = (1f / 5);
		particles.Stop();
    }

    private void Start()
	{
		if (SkipStartAnimation)
		{
			// Normalized time 1 jumps the start clip to its last frame, skipping the drop.
			startAnimation.Play("medkit_start", 0, 1);
			StartCoroutine(CoMain());
		}
		else
		{
			AnimationEventHandler handler = startAnimation.GetComponent<AnimationEventHandler>();
			// Healing waits for the drop animation's event.
			handler.AnimationEvent += OnMedkitDropped;
			startAnimation.enabled = true;
		}
	}

	private void OnMedkitDropped()
	{
		AnimationEventHandler handler = startAnimation.GetComponent<AnimationEventHandler>();
		// Unsubscribing here stops a repeated event from starting CoMain a second time.
		handler.AnimationEvent -= OnMedkitDropped;
		StartCoroutine(CoMain());
	}

	private IEnumerator CoMain()
	{
		// The medkit is registered only when healing starts and removed just before it is
		// destroyed.
		GameController.Instance.UnitRegister.Medkits.Add(this);
		float healCount = BattleParams.Instance.MedkitHealCount;
		float delaySec = BattleParams.Instance.MedkitHealDelaySec;

		particlesControler.EmitMax(particles);
		// Example: a count of 3 runs i = 0, 1, 2, and only i = 2 is treated as the last iteration.
		for (int i = 0; i < healCount; ++i)
		{
			var explosionInstance = Instantiate(explosion, transform, false);
			explosionInstance.gameObject.SetActive(true);
			explosionInstance.transform.localPosition += new Vector3(0, 0, -0.01f);
			explosionInstance.SetTeamForHealing(GameController.Settings.Mode == GameController.Mode.Campaign
				? UnitTeam.Left
				: TeamForHealing);
			// The second argument is the medic's upgrade rank only when SkipStartAnimation is set,
			// and 0 otherwise. Each explosion shows the zone and then destroys itself in its
			// callback.
			explosionInstance.Explode(() =>
			{
				ShowGreenZone();
				Destroy (explosionInstance.gameObject);
			}, SkipStartAnimation ? UnitUpgradeManager.Instance.GetRecord(CreatureTemplate.CreatureType.h_medic).CurrentRank : 0);//show greenZone when initial explosion stops
			bool isLastIteration = i == healCount - 1;
			// The last iteration skips the delay, ramps the particles down and removes the start
			// animation object.
			if (isLastIteration)
			{
				particlesControler.EmitFromMaxToMin(particles, FxEmitRateController.EmitReason.MedkitExplosion);
				Destroy(startAnimation.gameObject);
			}
			else
			{
				// The delay is counted in fixed time, so changes to the time scale stretch it as
				// well.
				float nextTime = Time.fixedTime + delaySec;
				while (Time.fixedTime < nextTime)
				{
					yield return WaitFor.FixedUpdate;
				}
			}
		}
				
		// Gives the fade-in time to finish before the fade-out begins.
		yield return new WaitForSeconds(GreenZoneFadeInTime);
		HideGreenZone();
		//ждем пока закончится смерчик
		yield return new WaitForSeconds(GreenZoneFadeOutTime + particles.main.startLifetime.constant);			
		// The fade-out tween is killed before the zone is destroyed, so its setter stops running.
		TweenUtils.KillAndNull(ref greenZoneTween);
		if (greenZone != null)
		{
			Destroy (greenZone.gameObject);
		}
		GameController.Instance.UnitRegister.Medkits.Remove(this);
		Destroy(gameObject);		
	}

	private void ShowGreenZone()
	{
		// An active zone was already shown by an earlier explosion, so later callbacks do not
		// restart the fade.
		if (greenZone.gameObject.activeSelf) 
		{
			return;
		}
      
		greenZone.gameObject.SetActive(true);
		// The zone's authored alpha is the fade-in target, and the fade starts from 0.
		float oldAlpha = greenZone.color.a;
		greenZone.SetAlpha(0);			
		TweenUtils.KillAndNull(ref greenZoneTween);
		// OnKill clears the field so the tween is dropped once it finishes or is killed.
		greenZoneTween = 
			DOTween.To(TryGetGreenZoneColorA, (v) => TrySetGreemZoneColorA (v), oldAlpha, GreenZoneFadeInTime)
			.OnKill(() => greenZoneTween = null);
	}

	private float TryGetGreenZoneColorA()
	{
		// The getter and setter tolerate the zone being destroyed while a tween is still running.
		return greenZone == null ? 0f : greenZone.color.a;
	}

	private void TrySetGreemZoneColorA(float v)
	{
		if (greenZone == null)
		{
			return;
		}

		greenZone.SetAlpha (v);
	}

	private void HideGreenZone()
	{
		if (greenZone == null) 
		{
			return;
		}
        
		TweenUtils.KillAndNull(ref greenZoneTween);
		greenZoneTween = 
			DOTween.To(TryGetGreenZoneColorA, (v) => TrySetGreemZoneColorA (v), 0, GreenZoneFadeOutTime)
			.OnKill(() => greenZoneTween = null);
	}

	private void OnDisable () 
	{
		// Stops the particle ramp if the medkit is disabled or destroyed partway through its
		// sequence.
		particlesControler.StopMinToMaxEmit(particles);
	}
}
