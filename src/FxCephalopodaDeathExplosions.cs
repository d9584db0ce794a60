/*
 * Plays rounds of explosions one after another, because each round is awaited with yield return.
 * Each round plays the base explosion sound, then spawns four explosion instances as children at
 * fixed local positions, 0.4 s apart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxCephalopodaDeathExplosions : MonoBehaviour
{
    [SerializeField] FxExplosion explosionProt;
    [SerializeField] AudioSource audioSource;

    /// <summary>
    /// Index into positions. It only increases and is never reset, so the eight positions are used
    /// in order across all rounds and all calls to PlayExplosions.
    /// </summary>
    int positionIndex;
    List<Vector3> positions = new List<Vector3>
        {
            new Vector3(85f, 100f),
            new Vector3(95f, 75f),
            new Vector3(15f, 110f),
            new Vector3(15f, 20f),
            new Vector3(65f, 130f),
            new Vector3(60f, 45f),
            new Vector3(15f, 85f),
            new Vector3(10f, 55f)
        };

    public void PlayExplosions(int count)
    {
        StartCoroutine(DeathExplosions(count));
    }

    IEnumerator DeathExplosions(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return StartCoroutine(DeathExplosionsOnce());
        }
    }

    IEnumerator DeathExplosionsOnce()
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(s => s.PlayBaseExplosion(this.audioSource));
        yield return StartCoroutine(PlayExplosionAnimations());
    }

    IEnumerator PlayExplosionAnimations()
    {
        for (int i = 0; i < 4; i++)
        {
            FxExplosion explosion = Instantiate(explosionProt);
            explosion.transform.SetParent(transform);
            // localPosition is relative to this object, because the explosion was just parented to
            // it.
            explosion.transform.localPosition = positions[positionIndex++];
            // The wait also follows the fourth spawn, so one round lasts 4 × 0.4 = 1.6 s.
            yield return new WaitForSeconds(0.4f);
        }
    }
}
