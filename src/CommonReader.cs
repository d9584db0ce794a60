/*
 * Base for config readers that take values from a string-keyed dictionary, with per-environment
 * key overrides and an optional key prefix. Subclasses implement ClearLoadedItems and may override
 * LoadItems and PostLoadItems. Every lookup goes through TryGetDictionaryValue, which tries a
 * suffixed key before the plain one. A missing key logs a warning unless warn is false, then falls
 * back to null or the given default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class CommonReader
{
    private const string KeySuffixDev = "@dev";
    private const string KeySuffixProdTest = "@prodtest";

    public abstract void ClearLoadedItems();

    /// <summary>
    /// Chains to the prefix constructor with an empty prefix, so prefixed lookups use the key
    /// unchanged.
    /// </summary>
    protected CommonReader()
        : this(string.Empty)
    {
    }

    public CommonReader(string itemPrefix)
    {
        ItemPrefix = itemPrefix;
    }

    public string ItemPrefix { get; private set; }

    /// <summary>
    /// Returns the nested dictionary stored under key; a value of any other type makes the cast
    /// throw.
    /// </summary>
    public static Dictionary<string, object> GetValues(Dictionary<string, object> dict, string key, bool warn = true)
    {
        object value;
        if (TryGetDictionaryValue(dict, key, out value))
        {
            var d = (Dictionary<string, object>)value;
            return d;
        }

        if (warn)
            Debug.LogWarning(string.Format("key {0} not found", key));

        return null;
    }

    /// <summary>
    /// In production testing "key@prodtest" takes precedence over "key", and in development
    /// "key@dev" does; otherwise, or when the suffixed key is absent, the plain key is used.
    /// Example: in development, "quest_1" first tries "quest_1@dev".
    /// </summary>
    public static bool TryGetDictionaryValue(Dictionary<string, object> dict, string keyWithoutSuffix, out object value)
    {
        if (Game.IsProductionTesting)
        {
            var keyForProductionTest = keyWithoutSuffix + CommonReader.KeySuffixProdTest;
            if (dict.TryGetValue(keyForProductionTest, out value))
                return true;
        }
        else if (Game.IsDevelopment)
        {
            var keyForDev = keyWithoutSuffix + CommonReader.KeySuffixDev;
            if (dict.TryGetValue(keyForDev, out value))
                return true;
        }

        return dict.TryGetValue(keyWithoutSuffix, out value);
    }

    public virtual bool LoadItems(Dictionary<string, object> dict)
    {
        return false;
    }

    public virtual void PostLoadItems()
    {
    }

    [Obsolete("Use LoadItems instead")]
    public virtual bool LoadItem(string unparsedKey, object value)
    {
        return true;
    }

    /// <summary>
    /// Prepends ItemPrefix, so with prefix "quests_" the key "x" is looked up as "quests_x" and its
    /// suffixed forms.
    /// </summary>
    protected object GetPrefixedValue(Dictionary<string, object> dict, string keyToPrefix, object defaultValue, bool warn = true)
    {
        return GetValue(dict, ItemPrefix + keyToPrefix, defaultValue, warn);
    }

    protected int GetPrefixedIntValue(Dictionary<string, object> dict, string keyToPrefix, object defaultValue, bool warn = true)
    {
        return Convert.ToInt32(GetPrefixedValue(dict, keyToPrefix, defaultValue, warn));
    }

    public object GetValue(Dictionary<string, object> dict, string key, object defaultValue = null, bool warn = true)
    {
        object value;
        if (TryGetDictionaryValue(dict, key, out value))
            return value;

        if (warn)
            Debug.LogWarning(string.Format("key {0} not found", key));

        return defaultValue;
    }
}
