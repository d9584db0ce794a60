/*
 * Wraps a smoke particle system. Setup applies a preset, TweenParticlesAlpha fades the smoke in or
 * out and toggles the object, and Kill fades the particles over killTime. It then waits out the
 * start lifetime so emitted particles expire, raises SmokeDestroy and destroys the object.
 * destroyCalled stops coroutines from starting after destruction, and killed makes Kill run only
 * once.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class FxBlackSmoke : MonoBehaviour
{
    [SerializeField] ParticleSystem particles;
    [SerializeField] float killTime;

	bool destroyCalled;
    bool killed;
    Sequence particlesAlphaTween;

    public enum SmokeSettings
    {
        None = 0,
        BusPartSmoke = 1,
    }

    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check.
    /// </summary>
    public event Action SmokeDestroy = () => {};

    public Color StartColor =>
        particles.main.startColor.color;

    public bool IsPlaying
    {
		get => particles.isPlaying;
		set
		{
			if(value)
			{
				particles.Play();
			}
			else
			{
				particles.Stop();
			}
		}
	}

    float StartLifeTimeMax =>
        particles.main.startLifetime.constantMax;

    public void Setup(SmokeSettings settings)
    {
        switch (settings)
        {
            case SmokeSettings.None:
                break;

            case SmokeSettings.BusPartSmoke:
                // MinMaxCurve is a struct, so each curve is edited as a copy and then assigned
                // back to take effect.
                ParticleSystem.VelocityOverLifetimeModule velocity = particles.velocityOverLifetime;
                ParticleSystem.MinMaxCurve moveX = velocity.x;
                moveX.constantMin = 10;
                moveX.constantMax = 40;
                velocity.x = moveX;
                ParticleSystem.MinMaxCurve moveY = velocity.y;
                moveY.constantMin = 0;
                moveY.constantMax = 0;
                velocity.y = moveY;

                ParticleSystem.EmissionModule emission = particles.emission;
                emission.rateOverTime = 20;

                ParticleSystem.MainModule main = particles.main;
                ParticleSystem.MinMaxCurve lifetime = main.startLifetime;
                lifetime.constantMin = 1;
                lifetime.constantMax = 3;
                main.startLifetime = lifetime;

                ParticleSystem.MinMaxGradient color = main.startColor;
                // White with alpha 0x3C, which is 60/255 or about 0.24.
                color.color = new Color32(0xFF, 0xFF, 0xFF, 0x3C);
                main.startColor = color;
                break;

            default:
                throw new Exception("Unexpected smoke type: " + settings);
        }

        CheckSmokeSpeedBySandstorm();
    }

    public void TweenParticlesAlpha(float startValue, float toValue, float duration)
    {
        TweenUtils.KillAndNull(ref particlesAlphaTween);

        // Activates the object before a fade-in so the particles can be seen.
        if (toValue > 0f)
        {
            gameObject.SetActive(true);
        }

        Colors.SetParticlesStartColor(particles, Colors.ChangeAlpha(StartColor, startValue));
        particlesAlphaTween = DOTween.Sequence()
            .Append(Colors.TweenParticles(particles, toValue, duration))
            .AppendInterval(StartLifeTimeMax)
            .AppendCallback(() => gameObject.SetActive(toValue > 0f))
            .OnKill(() => particlesAlphaTween = null);
    }

    public void Kill()
    {
		if(killed)
		{
			return;
		}

		killed = true;

        // Drops any running alpha tween so it cannot switch the object on or off in the middle of
        // the fade.
        TweenUtils.KillAndNull(ref particlesAlphaTween);
        Colors.HideParticles(particles, killTime, HideComplete);
    }

    public void DelayedKill(float delay)
    {
        if (destroyCalled)
        {
            return;
        }

        StartCoroutine(KillDelay(delay));
    }

    /// <summary>
    /// Runs when the particle fade ends; it does nothing once the object has been destroyed.
    /// </summary>
    void HideComplete()
    {
        if (destroyCalled)
        {
            return;
        }

        StartCoroutine(WaitForSmokeFade());
    }

    IEnumerator WaitForSmokeFade()
    {
        yield return new WaitForSeconds(particles.main.startLifetime.constant);
        SmokeDestroy();
        Destroy(gameObject);
    }

    IEnumerator KillDelay(float time)
    {
        yield return new WaitForSeconds(time);

	    Kill();
    }

    void CheckSmokeSpeedBySandstorm()
    {
        // Reapplied on Setup and on every enable, but only when a controller and weather exist and
        // the sand effect is enabled.
        if (GameController.Instance != null && GameController.Instance.Weather != null && GameController.Instance.Weather.SandEffect.IsEnabled)
	        SandEffect.MoveSmoke(particles);
    }

    void OnEnable()
    {
        CheckSmokeSpeedBySandstorm();
    }

	void OnDisable()
	{
		// Stops any alpha tween while the object is inactive.
		TweenUtils.KillAndNull(ref particlesAlphaTween);
	}

	void OnDestroy()
    {
        destroyCalled = true;
    }
}
