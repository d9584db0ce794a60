using System.Collections.Generic;

/// <summary>
/// The settings of one attack, filled by the dealer before the hit and read by the target and by
/// the listeners of its WasAttacked event. An option that was never set reads as the caller's
/// default.
/// </summary>
public class AttackOptions
{
    private readonly Dictionary<AttackOption, object> values = new Dictionary<AttackOption, object>();

    public object this[AttackOption option]
    {
        get
        {
            object value;
            values.TryGetValue(option, out value);
            return value;
        }
        set
        {
            values[option] = value;
        }
    }

    public bool Contains(AttackOption option)
    {
        return values.ContainsKey(option);
    }

    /// <summary>
    /// The stored value, or defaultValue when the option is not set. A stored value of another type
    /// also gives defaultValue when ignoreWrongType is set, and throws otherwise.
    /// </summary>
    public T TryGet<T>(AttackOption option, T defaultValue = default(T), bool ignoreWrongType = false)
    {
        object value;
        if (!values.TryGetValue(option, out value))
        {
            return defaultValue;
        }

        if (value is T)
        {
            return (T)value;
        }

        if (value == null || ignoreWrongType)
        {
            return defaultValue;
        }

        throw new System.InvalidCastException(string.Format("Attack option {0} holds {1}, not {2}",
            option, value.GetType().Name, typeof(T).Name));
    }
}
