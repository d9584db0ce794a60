/*
 * Spawns a random bus damage word each time the linked base reports an attack. Awake hands the
 * word sprites and prefab to the pooling base class before Start subscribes to the base's
 * WasAttacked event.
 */
using UnityEngine;

public class FxBusDamage : FxDamageWordEffect
{
    #region Inspector

    [SerializeField] SpriteHolder busDamageSpriteHolder;
    [SerializeField] SpriteRenderer busDamagePrefab;
    [SerializeField] CommonBaseBehaviour baseBehaviour;

    #endregion


    #region MonoBehaviour

    void Awake()
    {
        Init(busDamageSpriteHolder, busDamagePrefab.gameObject);
    }

    void Start()
    {
        if(baseBehaviour != null)
        {
            // The handler is removed again in OnDestroy, so the base stops calling into this
            // effect once it is gone.
            baseBehaviour.WasAttacked += OnBaseAttacked;
        }
    }

    void OnDestroy()
    {
        if(baseBehaviour != null)
        {
            baseBehaviour.WasAttacked -= OnBaseAttacked;
        }
    }

    #endregion


    #region Callbacks

    private void OnBaseAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        Spawn();
    }

    #endregion
}
