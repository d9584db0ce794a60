using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Reads enums from strings case-insensitively and falls back when a name is not recognised.
/// </summary>
internal class TolerantEnumConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		var type = IsNullableType(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType;
		return type.IsEnum;
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		var isNullable = IsNullableType(objectType);
		var enumType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;
		var names = Enum.GetNames(enumType);

		if (reader.TokenType == JsonToken.String)
		{
			var enumText = reader.Value.ToString();
			if (!string.IsNullOrEmpty(enumText))
			{
				try
				{
					return Enum.Parse(enumType, enumText, true); // (IgnoreCase = true)
				}
				catch (Exception)
				{
				}
			}
		}

		// For a non-nullable enum, an unknown or non-string value maps to a member named "Unknown"
		// (any case) if the enum has one. Otherwise the result is the first declared member.
		if (!isNullable)
		{
			var foundName = names.Where(n => string.Equals(n, "Unknown", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
			if (foundName == null)
			{
				foundName = names.FirstOrDefault();
				if (foundName == null)
				{
					return Activator.CreateInstance(enumType);
				}
			}

			return Enum.Parse(enumType, foundName);
		}

		return null;
	}

	/// <summary>
	/// Writes the member name, so the value round-trips through the case-insensitive parse in
	/// ReadJson.
	/// </summary>
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		writer.WriteValue(value.ToString());
	}

	private bool IsNullableType(Type t)
	{
		return (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
	}
}
