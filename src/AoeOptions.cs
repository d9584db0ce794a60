using System.Collections.Generic;

/// <summary>
/// Settings of an AoE template (keys Aoe.TemplateOption) or of one of its effects (keys
/// Aoe.EffectOption); an option that was not set reads as the caller's default.
/// </summary>
public class AoeOptions<TKey>
{
    private readonly Dictionary<TKey, object> values = new Dictionary<TKey, object>();

    public AoeOptions<TKey> Set(TKey key, object value)
    {
        values[key] = value;
        return this;
    }

    /// <summary>
    /// True when the option is set with a value of type T. Otherwise value is defaultValue and the
    /// result false; a value of another type throws unless ignoreWrongType is set.
    /// </summary>
    public bool TryGetOption<T>(TKey key, out T value, T defaultValue, bool ignoreWrongType = false)
    {
        object stored;
        if (values.TryGetValue(key, out stored))
        {
            if (stored is T)
            {
                value = (T)stored;
                return true;
            }

            if (!ignoreWrongType)
            {
                throw new System.InvalidCastException(string.Format("Aoe option {0} holds {1}, not {2}",
                    key, stored == null ? "null" : stored.GetType().Name, typeof(T).Name));
            }
        }

        value = defaultValue;
        return false;
    }
}
