/*
 * Writes enumeration objects to JSON as their underlying value, and reads them back by
 * deserializing that value and casting it to the enumeration base type. The two empty subclasses
 * fix the value type to string or int.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenvolin.Utilities;

public class AbstractEnumConverter<TEnum>
	: AbstractEnumJsonConverter<TEnum, string>
	where TEnum : AbstractEnum<TEnum> { }

public class AbstractEnumIntConverter<TEnum>
	: AbstractEnumJsonConverter<TEnum, int>
	where TEnum : AbstractEnumInt<TEnum> { }

public class AbstractEnumJsonConverter<TEnum, TValue>
	: JsonConverter<AbstractEnumBase<TEnum, TValue>>
	where TEnum : AbstractEnumBase<TEnum, TValue>
	where TValue : IComparable
{
	public override bool CanConvert(Type typeToConvert) => true;
	public override AbstractEnumBase<TEnum, TValue>? Read(
		ref Utf8JsonReader reader,
		Type typeToConvert,
		JsonSerializerOptions options)
		=> (AbstractEnumBase<TEnum, TValue>?)
			JsonSerializer.Deserialize<TValue>(ref reader, options);

	/// <summary>
	/// Only Value is emitted, so the JSON holds no type or name information.
	/// </summary>
	public override void Write(
		Utf8JsonWriter writer,
		AbstractEnumBase<TEnum, TValue> value,
		JsonSerializerOptions options)
		=> JsonSerializer.Serialize(writer, value.Value, options);
}
