/*
 * Spawns units from a bandit truck's door by plugging the truck controller into the shared
 * door-spawning loop. The truck's DoorTrigger event plays the door sound and releases one queued
 * unit. The door counts as finished once its animator state has played through.
 */
using UnityEngine;

public class BanditTruckSpawner : CarsDoorSpawner<BanditTruckController>
{
    [SerializeField] private AudioSource doorAudioSource;

    public override float XPosUnderShooterFire => transform.position.x;

    protected override void StartStateControlCoroutine()
    {
        StartCoroutine(CoMain());
    }

    protected override void SubscribeOnDoorAnimationEvent()
    {
        CarController.DoorTrigger += DoorEvent;
    }

    private void DoorEvent()
    {
        SoundManager.Instance.TryPlayOn((SoundsCommon m) => { m.PlayBusDoors(doorAudioSource); });
        DoorTriggered();
    }

    protected override bool IsDoorClipEnded()
    {
        // normalizedTime reaches 1 after one full pass of the current state on layer 0, so a value
        // of 0.6 mid-clip keeps the spawning loop waiting.
        return CarController.DoorAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
    }

    protected override void PlayDoorAnimator()
    {
        CarController.PlayDoorAnimation();
    }

    protected override void ResetDoorAnimator()
    {
        CarController.ResetDoorAnimation();
    }

    protected override Vector2 GetDoorSpawnXZ()
    {
        return CarController.GetDoorXZ();
    }

    protected override void SpawnFromDoor(CreatureTemplate.CreatureType unit)
    {
        // Rolling touch starts on the truck before the base method places the unit.
        CarController.LayerEffects.StartRollingTouch();
        base.SpawnFromDoor(unit);
    }
}
