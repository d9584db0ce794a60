/*
 * Crit word effect that gives its crit sprites and prefab to the pooling base in Awake. Offset
 * exposes an inspector-set position offset to callers.
 */
using UnityEngine;
using UnityEngine.UI;

public class FxCritEffect : FxDamageWordEffect
{
    [SerializeField] SpriteHolder critWords;
    [SerializeField] SpriteRenderer damagePrefab;
    [SerializeField] Vector3 offset;
    
    public Vector3 Offset { get { return offset; } }

    public void Awake()
    {
        Init(critWords, damagePrefab.gameObject);
    }
}
