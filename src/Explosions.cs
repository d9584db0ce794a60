/*
 * Holds the prefab references for the three explosion kinds and spawns the blood, alien-death and
 * small-death visuals. Each public spawn method shifts the position vertically by its own fixed
 * amount. SpawnExplosion then instantiates the prefab, adds the depth-based sprite Y offset and
 * nudges z slightly.
 */
using UnityEngine;

public class Explosions : MonoBehaviour
{
    public const int DefaultExplosionZ = 200;

    [SerializeField]
    private BoxColliderExplosion boxColliderExplosion;

    [SerializeField]
    private DamageExplosion damageExplosion;

    [SerializeField]
    private HealExplosion healExplosion;

    public BoxColliderExplosion BoxColliderExplosion {
        get { return this.boxColliderExplosion; }
    }

    public DamageExplosion DamageExplosion {
        get { return this.damageExplosion; }
    }

    public HealExplosion HealExplosion {
        get { return this.healExplosion; }
    }

    public void SpawnBloodExplosion(Vector3 position)
    {
        // Blood moves 30 down, alien death 25 up and the small death 14 down before the depth
        // offset is added.
        position += new Vector3(0, -30, 0);
        this.SpawnExplosion(position, GameController.Instance.BattleEffects.FxBloodExplosion);
    }

    public void SpawnAlienDeathExplosion(Vector3 position)
    {
        position += new Vector3(0, 25f, 0);
        this.SpawnExplosion(position, GameController.Instance.BattleEffects.FxAlienDeathExplosion);
    }

    public void SpawnSmallDeathExploson(Vector3 position)
    {
        position += new Vector3(0, -14f, 0);
        this.SpawnExplosion(position, GameController.Instance.BattleEffects.FxBloodExplosionSmall);
    }

    private void SpawnExplosion(Vector3 position, FadingBattleFx prefab)
    {
        var fx = Instantiate(prefab);
        // The extra y comes from ApplySpriteOffsetY for this depth, so two effects at the same y
        // but different z end up at different heights.
        var newY = position.y + ApplySpriteOffsetY.Get(position.z);
        // The 0.01 added to z separates the effect from anything sitting at exactly the given
        // depth.
        fx.transform.position = new Vector3(position.x, newY, position.z + 0.01f);
    }
}
