/*
 * Flies a crow leftward with a random, slowly changing velocity and removes it once it passes x =
 * -2000. Awake picks the velocity and acceleration. Start matches the flap animation speed to the
 * horizontal speed, and FixedUpdate integrates the motion.
 */
using UnityEngine;

public class Crow : MonoBehaviour
{
    private const float MinVelocity = 50f;
    private const float MaxVelocity = 200f;
    
    private Vector3 velocity;
    private Vector3 accel;

    private Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();

        velocity = new Vector3(Random.Range(-MaxVelocity, -MinVelocity),
                               Random.Range(2f, 10f),
                               0f);
        // Acceleration has x in -50..-10 and y in 0..20, so the crow keeps speeding up leftward
        // and drifting upward.
        accel = new Vector3(Random.Range(-10f, -50f), Random.Range(0f, 20f), 0f);
    }

    void Start()
    {
        var minMultiplier = 1f;
        var maxMultiplier = 2f;
        // |velocity.x| lies in 50..200 and is mapped to 0..1. For example, at -125 the parameter
        // is 0.5, which gives a SpeedMultiplier of 1.5.
        var lerpParam = (Mathf.Abs(velocity.x) - MinVelocity) / (MaxVelocity - MinVelocity);
        var speedMultiplier = Mathf.Lerp(minMultiplier, maxMultiplier, lerpParam);

        // A random start time keeps crows spawned together from flapping in sync.
        animator.Play("Crow_fly", 0, Random.Range(0f, 1f));
        animator.SetFloat("SpeedMultiplier", speedMultiplier);
    }

    void FixedUpdate()
    {
        float delta = Time.fixedDeltaTime;

        // Velocity is updated before position, both scaled by the fixed step.
        velocity += accel * delta;
        transform.position = transform.position + velocity * delta;

        if (transform.position.x < -2000f)
        {
            Destroy(gameObject);
        }
    }
}
