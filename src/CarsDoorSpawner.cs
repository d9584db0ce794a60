/*
 * Queues units for a car and releases them one at a time through its door. A coroutine waits until
 * the door is active and the queue is non-empty, then plays the door animation and waits for it to
 * end, repeating while both conditions hold. Each door animation event that a subclass wires up
 * calls DoorTriggered, which dequeues and spawns one unit. Subclasses supply the animation, the
 * end check and the spawn point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class CarsDoorSpawner<TCarControllerClass> : Spawner
    where TCarControllerClass : CommonCar
{
    public TCarControllerClass CarController { get; private set; }
    protected Queue<CreatureTemplate.CreatureType> SpawnQueue { get; private set; }

    public bool DoorActive { get; protected set; }

    public void InitDoorSpawner(UnitTeam team, TCarControllerClass carController)
    {
        Init(team);
        CarController = carController;
        // The queue must exist before StartCoroutine, because the loop's first check runs
        // immediately and reads it.
        SpawnQueue = new Queue<CreatureTemplate.CreatureType>();
        DoorActive = false;

        StartCoroutine(SpawningFromDoorQueue());
        StartStateControlCoroutine();
        SubscribeOnDoorAnimationEvent();
    }

    private IEnumerator SpawningFromDoorQueue()
    {
        while (true)
        {
            // The idle check repeats every fixed step, so spawning resumes as soon as Activate is
            // called or a unit is queued.
            if (!DoorActive || SpawnQueue.Count < 1)
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

            PlayDoorAnimator();
            while (!IsDoorClipEnded())
                yield return WaitFor.FixedUpdate;
        }
    }

    public override void Restart()
    {
        Stop();
        base.Restart();
    }

    public override void Stop()
    {
        base.Stop();
        // Units still queued are dropped, so a restart begins with an empty queue.
        SpawnQueue.Clear();
    }

    protected abstract void ResetDoorAnimator();
    protected abstract void PlayDoorAnimator();
    protected abstract bool IsDoorClipEnded();
    protected abstract void SubscribeOnDoorAnimationEvent();
    protected abstract void StartStateControlCoroutine();
    protected abstract Vector2 GetDoorSpawnXZ();

    protected void DoorTriggered()
    {
        // Ignores door events that arrive after LockDoorNow or while nothing is queued.
        if (!DoorActive || SpawnQueue.Count < 1)
            return;

        var unit = SpawnQueue.Dequeue();
        SpawnFromDoor(unit);
    }

    protected virtual void SpawnFromDoor(CreatureTemplate.CreatureType unit)
    {
        Vector2 spawnXZ = GetDoorSpawnXZ();
        SpawnUnit(unit, spawnXZ.x, spawnXZ.y, GetLookDirection());
    }

    protected int GetLookDirection()
    {
        // The Left team faces +1 and every other team faces -1; HumanSpawner uses this sign to
        // offset door spawn positions.
        return Team == UnitTeam.Left ? 1 : -1;
    }

    public void Activate()
    {
        if (DoorActive)
        {
            Debug.LogWarning($"DoorSpawner already activated");
            return;
        }

        DoorActive = true;
    }

    public virtual void LockDoorNow()
    {
        DoorActive = false;
    }

    public override void AutoSpawn(CreatureTemplate.CreatureType unit,
        bool fromFinalWave = false)
    {
        // Only queues the unit; it appears later, on a door event while the door is active.
        SpawnQueue.Enqueue(unit);
    }

}
