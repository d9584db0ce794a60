/*
 * Drives a particle system's emission rate through coroutines run on Game.Instance, keeping at
 * most one ramp coroutine per controller. EmitMax sets the rate to the maximum and plays,
 * EmitFromMaxToMin ramps the rate down and then stops the system, and StopMinToMaxEmit halts both
 * the ramp and the system. Each entry point first stops any earlier ramp so two never write the
 * same rate.
 */
using System;
using System.Collections;
using UnityEngine;


public class FxEmitRateController
{
    private const int MaxEmmission = 10;
    /// <summary>
    /// Handle of the running ramp; null when no ramp is active.
    /// </summary>
    private Coroutine emitCoroutine;

    public void EmitMax(ParticleSystem ps)
    {
        if (ps == null)
        {
            throw new Exception("Can't start emit on particle system == null");
        }

        if (emitCoroutine != null)
        {
            Game.Instance.StopCoroutine(emitCoroutine);
            emitCoroutine = null;
        }

        var emisison = ps.emission;
        emisison.rateOverTime = MaxEmmission;

        if (!ps.isPlaying)
        {
            ps.Play();
        }
    }

    public void EmitFromMaxToMin(ParticleSystem ps, EmitReason reason)
    {
        if (ps == null)
        {
            throw new Exception("Can't start emit on particle system == null");
        }

        if (emitCoroutine != null)
        {
            Game.Instance.StopCoroutine(emitCoroutine);
            emitCoroutine = null;
        }

        emitCoroutine = Game.Instance.StartCoroutine(CoEmitFromMaxToMin(ps, reason));
    }

    private IEnumerator CoEmitFromMaxToMin(ParticleSystem ps, EmitReason reason)
    {
        if (!ps.isPlaying)
        {
            ps.Play();
        }

        // Counts 10 down to 0 inclusive, eleven steps 0.1 seconds apart, so the system stops after
        // about 1.1 seconds.
        for (int i = MaxEmmission; i >= 0; i--)
        {
            // Unity's overloaded null check is also true once the particle system has been
            // destroyed.
            if (ps == null)
            {
                throw new Exception(GetType().Name + " Particle system is null but CoEmitFromMaxToMin is not stopped! " + reason);
            }

            var emission = ps.emission;
            emission.rateOverTime = i;
            yield return new WaitForSeconds(.1f);
        }

        StopMinToMaxEmit(ps);
    }


    public void StopMinToMaxEmit(ParticleSystem ps)
    {
        // The Game.Instance check lets this be called while the game object is being torn down.
        if (emitCoroutine != null && Game.Instance != null)
        {
            Game.Instance.StopCoroutine(emitCoroutine);
            emitCoroutine = null;
        }

        if (ps != null)
        {
            ps.Stop();
        }
    }
    /// <summary>
    /// Used only in the exception message.
    /// </summary>
    public enum EmitReason
    {
        None,
        MedkitExplosion,
        UnitHeal
    }
}
