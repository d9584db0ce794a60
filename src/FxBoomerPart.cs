/*
 * A thrown part that damages units its trigger touches. Animation events toggle the trigger on,
 * spawning a dust burst, and then off again. Once the clip ends, a coroutine disables the trigger,
 * waits lifeTime, fades the sprite over hidingTime and destroys the object. Timings are in
 * milliseconds.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxBoomerPart : BaseBattleFx
{
    [SerializeField] AnimationEventHandler animationHandler;
    [SerializeField] ApplyParentByCategory applyParent;

    [SerializeField] int lifeTime = 5000;
    [SerializeField] int hidingTime = 2000;
    [SerializeField] int damage = 10;

    BoxCollider targetArea;
    float parentZ;

    public void SetParentZ(float z)
    {
        parentZ = z;
    }

    /// <summary>
    /// Mirrors the part and its trigger: a scale of -1 turns a center x of 12 into -12. Awake must
    /// have run first, because it sets targetArea.
    /// </summary>
    public void SetDirection(float scale)
    {
        transform.localScale = new Vector3(scale, 1f, 1f);
        var center = targetArea.center;
        center = new Vector3(scale * center.x, center.y, center.z);
        targetArea.center = center;
    }

    protected override void Awake()
    {
        base.Awake();
        targetArea = GetComponent<BoxCollider>();
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Coroutine());
    }

    IEnumerator Coroutine()
    {
        animationHandler.AnimationEvent = PartInZone;

        while (true)
        {
            if (IsClipEnded())
            {
                targetArea.enabled = false;
                // With the defaults this is a 5 s delay followed by a 2 s fade, run on the fixed
                // update.
                var hidingTween = DOTween.ToAlpha(() => Sprite.color, x => Sprite.color = x, 0, hidingTime / 1000f)
                    .SetUpdate(UpdateType.Fixed)
                    .SetDelay(lifeTime / 1000f);

                yield return hidingTween.WaitForCompletion();

                Destroy(gameObject);

                yield break;
            }

            yield return WaitFor.FixedUpdate;
        }
    }

    void OnTriggerEnter(Collider col)
    {
        var team = col.GetComponentInParent<CommonUnitBehaviour>();

        if (team == null)
        {
            return;
        }

        if (team.Type == UnitType.Base)
        {
            return;
        }
        // Pushes in the +1 direction when the unit is to the right of the part, otherwise -1.
        int direction = team.XYZ.x > transform.position.x ? 1 : -1;
        AttackManager.DoAttack(null, team, damage, DamageType.Explosion, direction);
    }

    void PartInZone()
    {
        // Odd events open the zone and drop a dust burst at ground level at parentZ + 28; even
        // events close it and enable parent assignment.
        targetArea.enabled = !targetArea.enabled;
        if (targetArea.enabled)
        {
            var dustExplosion = Instantiate(GameController.Instance.BattleEffects.FxDustExplosion);

            var pos = transform.position + targetArea.center;
            pos.y = 0;
            pos.z = parentZ + 28f;
            dustExplosion.transform.position = pos;
        }
        else
        {
            applyParent.enabled = true;
        }
    }
}
