/*
 * Wraps each out-parameter overload of SaveGame.ILoader.LoadItem in an extension method that
 * returns the loaded value, so a field can be set in one expression, as Migration.OnLoad does for
 * its int and bool items. Every overload passes itemName and defaultValue straight through to the
 * loader. What comes back for a missing item is decided by the loader.
 */
using System;


public static class ILoaderExtensions
{
	/// <summary>
	/// The overload is chosen from defaultValue's static type, so a literal 0 picks this int
	/// version and 0L the long one. A bare null literal fits the string, JObject and JArray
	/// overloads alike and needs a cast to compile.
	/// </summary>
	public static int LoadItem(this SaveGame.ILoader loader, string itemName, int defaultValue)
	{
		int value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static DateTime LoadItem(this SaveGame.ILoader loader, string itemName, DateTime defaultValue)
	{
		DateTime value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static TimeSpan LoadItem(this SaveGame.ILoader loader, string itemName, TimeSpan defaultValue)
	{
		TimeSpan value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static float LoadItem(this SaveGame.ILoader loader, string itemName, float defaultValue)
	{
		float value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static bool LoadItem(this SaveGame.ILoader loader, string itemName, bool defaultValue)
	{
		bool value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static long LoadItem(this SaveGame.ILoader loader, string itemName, long defaultValue)
	{
		long value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static ulong LoadItem(this SaveGame.ILoader loader, string itemName, ulong defaultValue)
	{
		ulong value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static string LoadItem(this SaveGame.ILoader loader, string itemName, string defaultValue)
	{
		string value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static Newtonsoft.Json.Linq.JObject LoadItem(this SaveGame.ILoader loader, string itemName, Newtonsoft.Json.Linq.JObject defaultValue)
	{
		Newtonsoft.Json.Linq.JObject value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}

	public static Newtonsoft.Json.Linq.JArray LoadItem(this SaveGame.ILoader loader, string itemName, Newtonsoft.Json.Linq.JArray defaultValue)
	{
		Newtonsoft.Json.Linq.JArray value;
		loader.LoadItem(itemName, out value, defaultValue);
		return value;
	}
}
