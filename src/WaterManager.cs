/*
 * Owns a battle's Water and Rage resources and regenerates one Water per fixed interval while
 * active. SetActive starts regeneration and subscribes to the game's update event on its first
 * activation. When paused it keeps the time left before the next gain, so pausing neither loses
 * nor skips progress. Spending, adding, compensating and bounding all go through a ResourceInfo,
 * and any change it reports is re-raised as ResourcesChanged. Dispose removes the update and
 * resource subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class WaterManager : IDisposable, WaterManager.IResourceDependant
{
    public static readonly int MaxWater = 100;
    public static readonly int MaxRage = 100;

    private bool isStarted;
    private bool isActive;
    /// <summary>
    /// Fixed-time moment at which the next unit of Water is granted while active.
    /// </summary>
    private float nextGainTime;
    /// <summary>
    /// Seconds per unit of Water; a waterPerSecond of 2 gives 0.5.
    /// </summary>
    private float timeInterval;
    /// <summary>
    /// Time still owed before the next gain, carried across a pause.
    /// </summary>
    private float inactiveTimeLeft;

    private Dictionary<Resource, ResourceInfo> resources;

    public event Action ResourcesChanged = () => { };

    public ResourceInfo Water
    {
        get { return resources[Resource.Water]; }
    }

    public ResourceInfo Rage
    {
        get { return resources[Resource.Rage]; }
    }

    public WaterManager(float waterPerSecond)
    {
        this.timeInterval = 1f / waterPerSecond;
        // Starting with a full interval means the first Water arrives one interval after the first
        // activation.
        this.inactiveTimeLeft = this.timeInterval;
        // Rage mode takes its starting rage from the weekly event config; every other mode uses
        // the battle parameters.
        var startingRage = GameController.Settings.Mode != GameController.Mode.Rage ? BattleParams.Instance.StartingRageResource : WeeklyEventManager.Config.Rage.StartRageValue;
        this.resources = new Dictionary<Resource, ResourceInfo>
        {
            {Resource.Water, new ResourceInfo(this, MaxWater, Resource.Water, BattleParams.Instance.StartingManaResource)},
            {Resource.Rage, new ResourceInfo(this, MaxRage, Resource.Rage, startingRage)}
        };
    }

    public void Dispose()
    {
        Game.Instance.Updated -= this.OnUpdated;
        foreach (Resource res in Enum.GetValues(typeof(Resource)))
        {
            this.resources[res].ResourceChanged -= this.OnResourcesChanged;
        }
    }

    /// <summary>
    /// Repeated calls with the same state do nothing, so the saved time left is not overwritten.
    /// </summary>
    public void SetActive(bool active)
    {
        if (this.isActive == active)
        {
            return;
        }

        this.isActive = active;
        if (active)
        {
            // Subscribes to Game.Updated only once, however many times the manager is paused and
            // resumed.
            if (!this.isStarted)
            {
                this.isStarted = true;
                Game.Instance.Updated += this.OnUpdated;
            }

            // Resumes the countdown: if 0.2 s was owed and play resumes at fixed time 15, the next
            // gain happens at 15.2.
            this.nextGainTime = Time.fixedTime + this.inactiveTimeLeft;
        }
        else
        {
            // Stores what was still owed: with the next gain at 10.3 and a pause at 10.1, 0.2 s is
            // kept.
            this.inactiveTimeLeft = this.nextGainTime - Time.fixedTime;
        }
    }

    private void OnUpdated()
    {
        if (!this.isActive)
        {
            return;
        }

        // At most one unit is granted per update; if the manager falls behind, it catches up by
        // one unit each update.
        if (this.nextGainTime <= Time.fixedTime)
        {
            // Advancing from the scheduled time rather than from now keeps the average rate steady
            // despite frame jitter.
            this.nextGainTime += this.timeInterval;
            this.resources[Resource.Water].Resource += 1;
        }
    }

    public bool CanSpendResources(CreatureTemplate.CostInfo cost)
    {
        return this.resources[cost.Resource].CanSpendResource(cost.Amount);
    }

    public void SpendResources(CreatureTemplate.CostInfo cost)
    {
        this.resources[cost.Resource].Resource -= cost.Amount;
    }

    public void AddResources(CreatureTemplate.CostInfo cost)
    {
        this.resources[cost.Resource].Resource += cost.Amount;
    }

    public void AddResource(Resource resource, int amount)
    {
        this.resources[resource].Resource += amount;
    }

    /// <summary>
    /// Raises the resource to at least the cost amount and never lowers it: with 20 stored and a
    /// cost of 50 it becomes 50.
    /// </summary>
    public void CompensateResources(CreatureTemplate.CostInfo cost)
    {
        if (this.resources[cost.Resource].Resource < cost.Amount)
        {
            this.resources[cost.Resource].Resource = cost.Amount;
        }
    }

    /// <summary>
    /// Caps the resource at the cost amount and never raises it: with 80 stored and a cost of 50 it
    /// becomes 50.
    /// </summary>
    public void BoundResources(CreatureTemplate.CostInfo cost)
    {
        if (this.resources[cost.Resource].Resource > cost.Amount)
        {
            this.resources[cost.Resource].Resource = cost.Amount;
        }
    }

    /// <summary>
    /// Applies the same flag to every resource; raiseEvent false suppresses only the extra summary
    /// event here, not the per-resource change events.
    /// </summary>
    public void SetResourcesUnlimited(bool isUnlimited, bool raiseEvent = true)
    {
        foreach (Resource res in Enum.GetValues(typeof(Resource)))
        {
            this.resources[res].IsResourceUnlimited = isUnlimited;
        }

        if (raiseEvent)
        {
            this.ResourcesChanged();
        }
    }

    /// <summary>
    /// Forwards each resource change; the delta is not passed on.
    /// </summary>
    public void OnResourcesChanged(int delta)
    {
        this.ResourcesChanged();
    }
}
