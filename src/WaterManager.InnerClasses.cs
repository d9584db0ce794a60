/*
 * Defines the resources a battle tracks and a per-resource holder that stores the current value,
 * caps it at a maximum and reports every real change as a signed delta. The holder subscribes its
 * owning IResourceDependant at construction, so the owner hears about each change through
 * OnResourcesChanged.
 */
using System;
using UnityEngine;

public partial class WaterManager
{
    public interface IResourceDependant
    {
        void OnResourcesChanged(int delta);
    }

    public enum Resource
    {
        Water,
        Rage
    }

    public class ResourceInfo
    {
        private int resource;
        private int oldResource;
        private int maxValue;
        private bool isResourceUnlimited;
        private Resource type;

        public event Action<int> ResourceChanged = (a) => { };

        /// <summary>
        /// The starting value is capped at the maximum, so a start of 150 with max 100 begins at
        /// 100; subscribing the manager here means it receives every later delta.
        /// </summary>
        public ResourceInfo(IResourceDependant manager, int maxValue, Resource type, int startingResource)
        {
            this.maxValue = maxValue;
            this.type = type;
            this.resource = this.oldResource = Mathf.Min(startingResource, maxValue);
            this.ResourceChanged += manager.OnResourcesChanged;
        }

        public int Resource
        {
            get { return this.resource; }
            // Only the upper bound is enforced: a write above max, or any write while unlimited,
            // becomes max. Example with max 100: value 95 plus 10 stores 100 and reports a delta
            // of +5.
            set
            {
                if (this.isResourceUnlimited || value > this.maxValue)
                {
                    value = this.maxValue;
                }

                // Writes that leave the value unchanged raise no event, so listeners see only
                // non-zero deltas.
                if (this.resource == value)
                {
                    return;
                }

                this.oldResource = this.resource;
                this.resource = value;
                this.ResourceChanged(this.resource - this.oldResource);
            }
        }

        public bool IsResourceUnlimited
        {
            get { return this.isResourceUnlimited; }
            set
            {
                this.isResourceUnlimited = value;
                // Turning unlimited on fills the resource to max, and the setter then keeps
                // pinning every write to max.
                if (value)
                {
                    this.Resource = this.maxValue;
                }
            }
        }

        public int MaxValue
        {
            get { return this.maxValue; }
        }

        public Resource Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// True when the amount fits exactly or with room to spare: with 30 stored, spending 30 is
        /// allowed and 31 is not.
        /// </summary>
        public bool CanSpendResource(int val)
        {
            return this.resource - val >= 0;
        }
    }
}
