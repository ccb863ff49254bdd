/*
 * Carries the pointer position, modifier keys, button state and dragged element bounds of a drag
 * or drop event, plus an optional JSON payload. The Get methods look up a named property in that
 * payload and deserialize it. When there is no payload or the key is missing, they return a
 * default instead. The unkeyed overloads read the property whose name is the empty string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;

public class DropEventArgs {
    public double ClientX { get; set; }
    public double ClientY { get; set; }
    public double OffsetX { get; set; }
    public double OffsetY { get; set; }
    public bool CtrlKey { get; set; }
    public bool ShiftKey { get; set; }
    public bool AltKey { get; set; }
    public bool MetaKey { get; set; }
    public int Button { get; set; }
    public int Buttons { get; set; }
    public RectangleF DraggedSize { get; set; }
    public JsonElement? Data { get; set; }

    /// <summary>
    /// Used by <see cref="DropArea"/> to accept an event. Ignore this in normal projects.
    /// </summary>
    [JsonIgnore]
    public bool? Accepted { get; set; }

    /// <summary>
    /// Builds a CSS position from the client coordinates: ClientX 10 and ClientY 20 give "left:
    /// 10px; top: 20px".
    /// </summary>
    public string AsFixedOffsets => $"left: {ClientX}px; top: {ClientY}px";
    public string AsLocalOffsets => $"left: {OffsetX}px; top: {OffsetY}px";

    public bool HasValue() => HasKey("");

    public bool HasKey(string key) {
        if (Data is not { } data) {
            return false;
        }

        return data.TryGetProperty(key, out _);
    }

    [return: NotNullIfNotNull(nameof(defaultValue))]
    public T? GetValue<T>(T? defaultValue = default) => GetKeyedValue("", defaultValue);
    public T? GetValue<T>() where T : struct => GetKeyedValue<T>("");

    [return: NotNullIfNotNull(nameof(defaultValue))]
    public T? GetKeyedValue<T>(string key, T? defaultValue = default) {
        // Returns defaultValue without deserializing when there is no payload or the key is
        // missing.
        if (Data == null || !Data.Value.TryGetProperty(key, out var value)) {
            return defaultValue;
        }

        return JsonSerializer.Deserialize<T>(value);
    }

    /// <summary>
    /// Unlike the overload with a default, this struct version returns null for a missing key, so
    /// callers can tell absence apart from a zero value.
    /// </summary>
    public T? GetKeyedValue<T>(string key) where T : struct {
        if (Data == null || !Data.Value.TryGetProperty(key, out var value)) {
            return null;
        }


        return JsonSerializer.Deserialize<T>(value);
    }
}
