/*
 * Debug button that spawns one unit of a chosen type through a ZombieSpawner on each click and
 * gives a short scale pulse as feedback. Init takes the icon from the human or enemy sprite
 * holder, based on the type, and records the scale the pulse returns to.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DebugZombieHireBtn : MonoBehaviour
{
    [SerializeField] private Button btn = null;
    [SerializeField] private Image icon = null;
    [SerializeField] private SpriteHolder spriteHolderEnemies = null;
    [SerializeField] private SpriteHolder spriteHolderHumans = null;

    private Tween buttonScaleTween;
    private Vector3 defaultButtonScale;

    public CreatureTemplate.CreatureType UnitType { get; set; }
    public ZombieSpawner Spawner { get; set; }

    private void Awake()
    {
        // None until Init assigns the real type.
        UnitType = CreatureTemplate.CreatureType.None;
        btn.onClick.AddListener(OnBtnClicked);
    }

    public void Init(CreatureTemplate.CreatureType unitType, ZombieSpawner spawner)
    {
        UnitType = unitType;
        Spawner = spawner;

        Sprite spr = null;
        if (UnitsManager.IsHumanPerson(unitType))
        {
            spr = spriteHolderHumans.GetSprite(unitType.ToString());
        }
        else
        {
            spr = spriteHolderEnemies.GetSprite(unitType.ToString());
        }

        icon.sprite = spr;
        icon.SetNativeSize();

        defaultButtonScale = btn.transform.localScale;
    }

    private void OnBtnClicked()
    {
        // Killing the old tween and restoring the recorded scale first keeps rapid clicks from
        // compounding the enlargement.
        TweenUtils.KillAndNull(ref buttonScaleTween);
        btn.transform.localScale = defaultButtonScale;
        // Scales to 1.2 over 0.08 s and back through two yoyo loops, ignoring Unity's time scale
        // because of SetUpdate(true). OnKill clears the field.
        buttonScaleTween = btn.transform
            .DOScale(1.2f, 0.08f)
            .SetUpdate(true)
            .SetLoops(2, LoopType.Yoyo)
            .OnKill(() =>
            {
                buttonScaleTween = null;
            });

        Spawner.SpawnOneUnit(UnitType);
    }
}
