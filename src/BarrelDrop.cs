/*
 * Plays a drop animation picked from the barrel type and reacts to the animation events the
 * handler reports. The first event plays a hit sound, spawns dust and an explosion, and the second
 * spawns the barrel unit and removes the dropper.
 */
using UnityEngine;

public class BarrelDrop : MonoBehaviour
{
    [SerializeField] private string barrelType = "barrel";
    [SerializeField] private CommonBaseBehaviour barrelInstance;
    [SerializeField] private Animator animator;
    [SerializeField] private AnimationEventHandler animationHandler;
    private int eventCount;

    /// <summary>
    /// Parsed again on every access, and Enum.Parse throws if barrelType is not the exact,
    /// case-sensitive name of a CreatureType member.
    /// </summary>
    private CreatureTemplate.CreatureType Type
    {
        get
        {
            return (CreatureTemplate.CreatureType)
                System.Enum.Parse(typeof(CreatureTemplate.CreatureType), barrelType);
        }
    }

    private void Awake()
    {
        // The Animator state name is the enum member's name followed by "_drop".
        var animation = Type + "_drop";
        animator.Play(animation);
        // Routes handler events here. Without this assignment neither the explosion nor the barrel
        // spawn ever happens.
        animationHandler.AnimationEvent = OnAnimationEvent;
    }

    private void OnAnimationEvent()
    {
        eventCount++;
        
        // Event 1 means the barrel passed behind the ground and event 2 means it landed. Later
        // events match neither branch, and the dropper is already destroyed after the second.
        if(eventCount == 1)
            OnBehindGround();
        else if(eventCount == 2)
            OnHitGround();
    }
    
    private void OnBehindGround()
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.BarrelHit());
        
        Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, 
            transform.position, Quaternion.identity);
        
        // взрыв бахилы
        var explosion = Instantiate(
            GameController.Instance.Explosions.BoxColliderExplosion, 
            transform.position, 
            Quaternion.identity);

        // The explosion deals the item's upgraded explosion damage (the barrel card's damage stat).
        var dmg = (int)BattleItemUpgradeManager.Instance.GetParameterValue(
            Type, BattleItemUpgradeManager.UpgradeType.ExplosionDamageIn);

        explosion.Init(Type, dmg);
    }

    private void OnHitGround()
    {
        var inst = Instantiate(barrelInstance,
            transform.position, Quaternion.identity);
        // The spawned barrel always joins the left team.
        inst.Init(UnitTeam.Left);
        // Only the spawned barrel instance remains after this.
        Destroy(gameObject);
    }
}
