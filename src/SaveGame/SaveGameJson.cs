using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SaveGame
{
    /// <summary>
    /// How item values map to JSON tokens, shared by the savers, the loaders and the defaults
    /// collector: numbers, booleans and strings as themselves, DateTime and TimeSpan as their ticks
    /// (so "larger" means "later"), JSON objects and arrays nested as they are.
    /// </summary>
    internal static class SaveGameJson
    {
        public static JToken ToToken(object value)
        {
            if (value == null)
                return JValue.CreateNull();
            if (value is DateTime)
                return new JValue(((DateTime)value).Ticks);
            if (value is TimeSpan)
                return new JValue(((TimeSpan)value).Ticks);
            var token = value as JToken;
            if (token != null)
                return token.DeepClone();
            return JToken.FromObject(value);
        }

        /// <summary>
        /// Reads token as T. Returns false (value = default(T)) when there is no token or it does not
        /// hold a T.
        /// </summary>
        public static bool TryFromToken<T>(string itemName, JToken token, out T value)
        {
            value = default(T);
            if (token == null)
                return false;

            Type type = typeof(T);
            try
            {
                if (token.Type == JTokenType.Null)
                {
                    // A stored null is a value only for types that can hold it.
                    return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
                }

                if (type == typeof(DateTime))
                {
                    if (token.Type == JTokenType.Integer)
                        value = (T)(object)DateTime.FromBinary((long)token);
                    else if (token.Type == JTokenType.Date)
                        value = (T)(object)(DateTime)token;
                    else
                        return false;
                    return true;
                }

                if (type == typeof(TimeSpan))
                {
                    if (token.Type != JTokenType.Integer)
                        return false;
                    value = (T)(object)new TimeSpan((long)token);
                    return true;
                }

                if (typeof(JToken).IsAssignableFrom(type))
                {
                    // A copy, so a caller that changes what it loaded does not change the loader.
                    object copy = token.DeepClone();
                    if (!(copy is T))
                        return false;
                    value = (T)copy;
                    return true;
                }

                // Objects and arrays are never read as plain values (e.g. a string).
                if (token.Type == JTokenType.Object || token.Type == JTokenType.Array)
                    return false;

                value = token.ToObject<T>();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("SaveGame, can not read item {0} ({1}) as {2}: {3}", itemName, token.Type, type.Name, e.Message);
                value = default(T);
                return false;
            }
        }
    }
}
