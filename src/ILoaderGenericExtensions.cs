using System;

/// <summary>
/// The returning form of LoadItem for any type, e.g. loader.LoadItem&lt;JArray&gt;("key"): the typed
/// helpers in ILoaderExtensions are preferred where they fit.
/// </summary>
public static class ILoaderGenericExtensions
{
	public static T LoadItem<T>(this SaveGame.ILoader loader, string itemName, T defaultValue = default(T))
	{
		T value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}
}
