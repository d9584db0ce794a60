/*
 * Drives the sandstorm's particle emitters. Setup sizes and places the sand and paper emitters for
 * a given height and puts the tumbleweed emitter at a fixed x. Two coroutines started on enable
 * produce occasional paper bursts and single tumbleweeds. Disabling stops both coroutines and
 * drops paper back to its low rate.
 */
using System.Collections;
using UnityEngine;

public class SandParticles : MonoBehaviour
{
    [SerializeField] private ParticleSystem sand = null;
    [SerializeField] private ParticleSystem[] paper = null;
    [SerializeField] private ParticleSystem tumbleweed = null;

    private Coroutine paperWaves;
    private Coroutine tumbleweedSpawn;

    private void OnEnable()
    {
        TurnPaperOff();
        paperWaves = StartCoroutine(CoPaperWaves());
        tumbleweedSpawn = StartCoroutine(CoTumbleweedSpawn());
    }

    private void OnDisable()
    {
        if (paperWaves != null)
        {
            StopCoroutine(paperWaves);
            paperWaves = null;
        }

        if (tumbleweedSpawn != null)
        {
            StopCoroutine(tumbleweedSpawn);
            tumbleweedSpawn = null;
        }

        TurnPaperOff();
    }

    /// <summary>
    /// Emitters sit at local x 766 and z -50, raised by 1.2 times their shape radius. With height
    /// 300, the sand radius is 100 at y 120, and each paper radius is 150 at y 180. Each emitter is
    /// started here.
    /// </summary>
    public void Setup(int height)
    {
        SetParticlesPos(sand, height / 3f);

        foreach (var p in paper)
            SetParticlesPos(p, height / 2f);

        Vector3 tumbleweedPos = transform.position;
        tumbleweedPos.x = 424f;
        tumbleweed.gameObject.transform.position = tumbleweedPos;
    }

    private void SetParticlesPos(ParticleSystem ps, float radius)
    {
        var shapeModule = ps.shape;
        shapeModule.radius = radius;
        var offsetVector = Vector3.back * 50f;
        offsetVector.y = shapeModule.radius * 1.2f;
        offsetVector.x = 766f;

        ps.gameObject.transform.localPosition = offsetVector;
        ps.Play();
    }

    private void TurnPaperOn()
    {
        foreach (var p in paper)
        {
            var emission = p.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(5f, 10f);
        }
    }

    private void TurnPaperOff()
    {
        foreach (var p in paper)
        {
            var emission = p.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f, 3f);
        }
    }

    /// <summary>
    /// Every 8 to 15 s, paper emission rises to 5–10 per second for 1 to 2 s, then returns to 0–3.
    /// </summary>
    private IEnumerator CoPaperWaves()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(8f, 15f));
            TurnPaperOn();
            yield return new WaitForSeconds(Random.Range(1f, 2f));
            TurnPaperOff();
        }
    }

    /// <summary>
    /// Every 10 to 20 s, the emitter moves to a random depth between 0 and 92 and emits one
    /// tumbleweed. Its y comes from ApplySpriteOffsetY for that depth, and x keeps the value set in
    /// Setup.
    /// </summary>
    private IEnumerator CoTumbleweedSpawn()
    {
        Vector3 pos;
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(10f, 20f));
            var oldPos = tumbleweed.gameObject.transform.position;
            pos = oldPos;
            pos.z = Random.Range(0f, 92f);
            pos.y = ApplySpriteOffsetY.Get(pos.z);
            tumbleweed.gameObject.transform.position = pos;
            tumbleweed.Emit(1);
        }
    }
}
