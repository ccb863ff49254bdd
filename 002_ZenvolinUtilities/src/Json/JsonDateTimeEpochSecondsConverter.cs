/*
 * Converts a DateTime to and from whole Unix seconds. Reading yields local time, and a token that
 * is not an integer becomes default. Writing drops any sub-second part.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenvolin.Utilities.Json;

public class JsonDateTimeEpochSecondsConverter : JsonConverter<DateTime>
{
	public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		return reader.TryGetInt64(out var l)
			? DateTimeOffset.FromUnixTimeSeconds(l).LocalDateTime
			: default;
	}

	public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
	{
		var date = new DateTimeOffset(value).ToUnixTimeSeconds();
		writer.WriteNumberValue(date);
	}
}
