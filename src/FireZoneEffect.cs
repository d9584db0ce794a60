/*
 * Runs a fire zone tied to an AoeObject. AoeSubscribe picks a start path by fireType: Barrel
 * spawns scattered FxIdleFire children at once, and ItemDrop spawns them on the second animation
 * event of the start clip. startTime marks when burning begins, and CoDestroy measures every
 * fire's LifeTime from it, hiding each fire when it is due. Once all fires report IsHided, the
 * coroutine destroys them and then the zone itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireZoneEffect : MonoBehaviour, IAoeEffectSubscriber
{
    [SerializeField] Animator animator;
    [SerializeField] AnimationEventHandler animationHandler;
    [SerializeField] AudioSource audioSource;
    [SerializeField] SpriteRenderer sprite;
    [SerializeField] ApplySpriteOffsetY spriteHolder;

    [SerializeField] GameObject idleFirePref;
    [SerializeField] FireType fireType;
    [SerializeField] float firesCount;

    private const string ClipName = "molotov_start";

    /// <summary>
    /// Candidate fire spots relative to the zone, given as x and depth; SpawnIdleFire removes each
    /// chosen entry so no two fires share a spot.
    /// </summary>
    private List<Vector2> positionsForIdleFire = new List<Vector2>
        {
            new Vector2(-32, -16),
            new Vector2(-30, -8),
            new Vector2(4, -3),
            new Vector2(4, -24),
            new Vector2(4, 9),
            new Vector2(4, -12),
            new Vector2(28, 9),
            new Vector2(28, -4),
            new Vector2(28, -13),
            new Vector2(40, -9),
            new Vector2(35, 0),
            new Vector2(40, 9),
            new Vector2(18, 9),
            new Vector2(18, 2),
            new Vector2(18, -12),
            new Vector2(18, -20),
            new Vector2(-12, -20),
            new Vector2(-12, -12),
            new Vector2(-12, 1),
            new Vector2(-12, 6)
        };

    int triggerCount;
    float startTime;
    List<FxIdleFire> idleFires;

    AoeObject AoeParent { get; set; }
    float BurningTime { get; set; }

    public enum FireType
    {
        None = 0,
        Barrel = 1,
        ItemDrop = 2,
    }

    public void AoeSubscribe(AoeObject aoe)
    {
        AoeParent = aoe;
        // Reparents to the shared effects parent while keeping the current world position.
        transform.SetParent(GameController.Instance.EffectsParent, true);

        BurningTime = aoe.LifeTime;
        idleFires = new List<FxIdleFire>();

        switch (fireType)
        {
            case FireType.Barrel:
                startTime = Time.fixedTime;
                SpawnIdleFire();
                break;
            case FireType.ItemDrop:
                // Holds back the AoE's target updater until OnTriggered releases it on the first
                // animation event.
                aoe.TargetsUpdaterStartDelayed = true;
                animationHandler.AnimationEvent = OnTriggered;
                animator.Play(ClipName);
                break;
            default:
                throw new Exception("FireZone invalid type: " + fireType);
        }
    }

    /// <summary>
    /// Driven by animation events of the start clip: event 0 starts the burn timer, plays the sound
    /// and releases the target updater; event 1 spawns the fires; event 2 makes the sprite fully
    /// transparent. Later events only advance the counter.
    /// </summary>
    void OnTriggered()
    {
        if (triggerCount == 0)
        {
            startTime = Time.fixedTime;

            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayMolotov(audioSource));

            AoeParent.TargetsUpdaterStartDelayed = false;
        }
        else if (triggerCount == 1)
        {
            SpawnIdleFire();
        }
        else if (triggerCount == 2 && sprite != null)
        {
            sprite.color = new Color(1f, 1f, 1f, 0f);
        }

        triggerCount++;
    }

    void SpawnIdleFire()
    {
        // firesCount is a float, so a fractional value rounds up: 2.5 gives three fires.
        for (int i = 0; i < firesCount; i++)
        {
            int index = UnityEngine.Random.Range(0, positionsForIdleFire.Count);
            var pos = positionsForIdleFire[index];
            positionsForIdleFire.RemoveAt(index);
            // Example: spot (-32, -16) becomes (-40.85, -10.6), which is placed 40.85 to the left
            // and 10.6 along z from the zone, with y unchanged.
            pos = pos + new Vector2(-8.85f, 5.4f); //offset from center of fireZone

            var fireInstance = Instantiate(idleFirePref);
            var fx = fireInstance.GetComponent<FxIdleFire>();
            fireInstance.transform.SetParent(transform, false);
            fireInstance.transform.position = transform.position + new Vector3(pos.x, 0, pos.y);
            // Lifetimes vary by up to a second either way, so fires die out one by one; a
            // BurningTime of 5 gives 4 to 6 seconds.
            fx.LifeTime = UnityEngine.Random.Range(BurningTime - 1f, BurningTime + 1f);
            idleFires.Add(fx);
        }

        // CoDestroy starts only after the fires exist; for ItemDrop, startTime was already set by
        // the first event, so lifetimes count from that event.
        StartCoroutine(CoDestroy());
    }

    IEnumerator CoDestroy()
    {
        float elapsedTime;
        int hideCount;

        while (true)
        {
            elapsedTime = Time.fixedTime - startTime;
            for (int i = 0; i < idleFires.Count; i++)
            {
                if (idleFires[i].LifeTime <= elapsedTime)
                {
                    idleFires[i].Hide();
                }
            }

            hideCount = 0;

            for (int i = 0; i < idleFires.Count; i++)
            {
                if (idleFires[i].IsHided)
                {
                    hideCount++;
                }
            }

            // With no fires, 0 >= 0 ends the loop at once and the zone destroys itself.
            if (hideCount >= idleFires.Count)
            {
                break;
            }

            yield return WaitFor.FixedUpdate;
        }

        for (int i = 0; i < idleFires.Count; i++)
        {
            Destroy(idleFires[i].gameObject);
        }

        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Detaches the callback so the handler no longer calls into this destroyed object.
        if (animationHandler != null)
        {
            animationHandler.AnimationEvent = null;
        }
    }
}
