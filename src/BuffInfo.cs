/*
 * Holds, for one buff type, up to two level-indexed value lists, one per RankDependentType, and
 * derives a multiplier from them.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class BuffInfo
{
    private readonly List<float>[] rankDependentValues;

    private float coeff;

    public BuffInfo(BuffManager.Type buffType)
    {
        // One slot per RankDependentType, so that enum's values cast to int must be 0 or 1.
        rankDependentValues = new List<float>[2];

        BuffType = buffType;
    }

    public float Coeff
    {
        // Uses the manager's current Level, not a per-buff level: a value of 25 gives 1.25, and
        // with no list the result is 1.
        get => 1f + GetRankDependentValue(BuffManager.RankDependentType.Value, BuffManager.Instance.Level) / 100f;
    }

    public BuffManager.Type BuffType { get; private set; }

    public float GetRankDependentValue(BuffManager.RankDependentType type, int buffLevel)
    {
        var values = rankDependentValues[(int)type];
        if (values == null || values.Count == 0)
            return 0f;
        // A level past the end of the list throws.
        return values[buffLevel];
    }

    public void SetRankDependentValues(BuffManager.RankDependentType buffValue, [CanBeNull] List<float> values)
    {
        rankDependentValues[(int)buffValue] = values;
    }

}
