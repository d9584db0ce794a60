/*
 * Animates one debris piece of a broken barricade. Awake picks a random animator controller and
 * plays its first clip. Init places the piece at a random offset around the given point inside a
 * container, rolls a lifetime and a launch velocity, and starts the fade. FixedUpdate moves it as
 * a projectile under constant downward gravity. After the lifetime, the sprite alpha is tweened to
 * 0 over fadeTime, and then the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BarricadeBreakParticle : MonoBehaviour
{
    [SerializeField]
    private float gravity;

    [SerializeField]
    private Vector2 startSpeedMin;

    [SerializeField]
    private Vector2 startSpeedMax;

    [SerializeField]
    private Vector2 lifeTime;

    [SerializeField]
    private Vector2 spawnOffset;

    [SerializeField]
    private float fadeTime;

    [SerializeField]
    private List<RuntimeAnimatorController> particleControllers;

    private Vector3 velocity;
    private Vector3 accel;
    private float lifeTimeCurrent;
    SpriteRenderer sprite;
    Animator animator;

    private void Awake ()
    {
        sprite = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();

        // The integer Random.Range excludes its upper bound, so with 3 controllers the index is 0,
        // 1 or 2; the list must hold at least one entry.
        int controllerIndex = Random.Range(0, particleControllers.Count);
        animator.runtimeAnimatorController = particleControllers[controllerIndex];
        if (animator.runtimeAnimatorController.animationClips.Length < 1){
            Debug.LogWarning("Not found animation for broken part of barricade!", this);
            return;
        }

        animator.Play(animator.runtimeAnimatorController.animationClips[0].name);
    }

    public void Init(Vector3 parentPosition, Transform container)
    {
        // Each offset is uniform in [-spawnOffset, +spawnOffset], so spawnOffset (10, 5) scatters
        // the piece within a 20 by 10 box.
        float offsetX = Random.Range(-spawnOffset.x, spawnOffset.x);
        float offsetY = Random.Range(-spawnOffset.y, spawnOffset.y);

        transform.SetParent(container, true);
        // The depth is fixed at -200, whatever the parent's z.
        transform.position = new Vector3(parentPosition.x + offsetX, parentPosition.y + offsetY, -200);

        lifeTimeCurrent = Random.Range(lifeTime.x, lifeTime.y);

        accel = new Vector3(0, -gravity, 0);

        // Random.Range(0, 2) yields 0 or 1, so the piece flies left or right with equal chance,
        // while vertical speed keeps the sign of the configured range.
        int sign = (Random.Range(0, 2) == 0) ? 1 : -1;
        float vx = Random.Range(startSpeedMin.x, startSpeedMax.x) * sign;
        float vy = Random.Range(startSpeedMin.y, startSpeedMax.y);
        velocity = new Vector3(vx, vy, 0);

        StartCoroutine(FadeOut());
    }

    IEnumerator FadeOut()
    {
        float timer = lifeTimeCurrent;
        yield return new WaitForSeconds(timer);

        DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0f, fadeTime)
            .OnComplete(() => Destroy(gameObject));
    }

    private void FixedUpdate ()
    {
        float dt = Time.fixedDeltaTime;
        // Velocity is updated before position; with gravity 500 and a 0.02 s step, vertical speed
        // drops by 10 each step.
        velocity = velocity + accel * dt;
        transform.position = transform.position + velocity * dt;
    }
}
