/*
 * Plays a staggered explosion across the child cars of this object and destroys the whole group
 * once every child has finished. Awake hides the children and counts them. Explode activates each
 * child 0.2 s apart and plays its Explosion animation. Each child then gets its own timer that
 * destroys it one second later and decrements the shared count.
 */
using System.Collections;
using UnityEngine;

public class CarGroupExplosion : MonoBehaviour
{
    private const float AnimationTime = 1f;

    [SerializeField]
    private GameObject explosionPrefab;

    private int animationCount;

    public void Explode()
    {
        StartCoroutine(CoExplode());
    }

    void Awake()
    {
        for(int i = 0; i < transform.childCount; ++i)
        {
            var carGameObject = transform.GetChild(i).gameObject;
            carGameObject.SetActive(false);

            // animationCount starts at the child count, and when DestroyAnimation brings it to
            // zero, the group is destroyed.
            ++animationCount;
        }
    }

    IEnumerator CoExplode()
    {
        // Children are copied into an array first, because the DestroyAnimation coroutines destroy
        // them while this loop is still yielding.
        var cars = new Transform[transform.childCount];
        for(int c = 0; c < cars.Length; ++c)
        {
            cars[c] = transform.GetChild(c);
        }

        for(int i = 0; i < cars.Length; ++i)
        {
            var carGameObject = cars[i].gameObject;
            var animator = carGameObject.GetComponent<Animator>();
            carGameObject.SetActive(true);
            animator.Play("Explosion");
            StartCoroutine(DestroyAnimation(carGameObject));

            yield return new WaitForSeconds(0.2f);
        }
    }

    IEnumerator DestroyAnimation(GameObject explosion)
    {
        yield return new WaitForSeconds(AnimationTime);

        Destroy(explosion);
        --animationCount;

        // With 3 children, the last one goes 1.4 s after Explode (0.4 s of stagger plus 1 s), and
        // only then does the group go.
        if(animationCount == 0)
        {
            Destroy(gameObject);
        }
    }
}
