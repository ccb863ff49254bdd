/*
 * Maps DateTime to and from a JSON integer of Unix epoch seconds, dropping sub-second precision.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenvolin.Utilities.Json;

public class JsonDateTimeEpochSecondsConverter : JsonConverter<DateTime> {
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
        // A number that is not a whole Int64 reads as default(DateTime).
        if (!reader.TryGetInt64(out var epochSeconds))
            return default;

        return DateTimeOffset.FromUnixTimeSeconds(epochSeconds).LocalDateTime;
    }

    public override void Write(
        Utf8JsonWriter writer,
        DateTime value,
        JsonSerializerOptions options
        ) {
        // A DateTime of Unspecified kind is treated as local time here.
        var epochSeconds = new DateTimeOffset(value).ToUnixTimeSeconds();
        writer.WriteNumberValue(epochSeconds);
    }
}
