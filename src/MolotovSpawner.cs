/*
 * Spawns a molotov explosion area effect here on Start, then removes itself.
 */
using UnityEngine;

public class MolotovSpawner : MonoBehaviour
{
    void Start()
    {
        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.MolotovExplosion, transform.position);
        Destroy(gameObject);
    }
}
