/*
 * Carries one drag event as deserialized from script: pointer coordinates, modifier keys, mouse
 * buttons, the dragged element's size and an optional JSON payload. The typed getters read a named
 * property of Data and deserialize it with System.Text.Json. They fall back to a default, or to
 * null for the struct overloads, when Data is absent or lacks the key.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text.Json;

namespace Zenvolin.VRC.OSCLink.Razor.Components.DragDrop;

public class DropEventArgs
{
    public double ClientX { get; set; }
    public double ClientY { get; set; }


    public double OffsetX { get; set; }
    public double OffsetY { get; set; }

    /// <summary>
    /// These format the client or offset coordinates as CSS left and top declarations, ready for a
    /// style attribute.
    /// </summary>
    public string AsFixedOffsets => $"left: {ClientX}px; top: {ClientY}px";
    public string AsLocalOffsets => $"left: {OffsetX}px; top: {OffsetY}px";

    public bool CtrlKey { get; set; }
    public bool ShiftKey { get; set; }
    public bool AltKey { get; set; }
    public bool MetaKey { get; set; }
    
    /// <summary>Indicates the primary button that triggered this event</summary>
    public int Button { get; set; }
    
    /// <summary>Indicates all buttons that are currently held down</summary>
    public int Buttons { get; set; }

    public RectangleF DraggedSize { get; set; }

    public JsonElement? Data { get; set; }

    /// <summary>Whether this value was calculated/parsed to be a valid droppable</summary>
    [System.Text.Json.Serialization.JsonIgnore] public bool? Accepted { get; set; }

    /// <summary>
    /// Looks for a property whose name is the empty string, the same key the parameterless GetValue
    /// overloads read.
    /// </summary>
    public bool HasValue() => HasKey("");

    public bool HasKey(string key) => (Data?.TryGetProperty(key, out _) ?? false);

    [return: NotNullIfNotNull(nameof(defaultValue))]
    public T GetValue<T>(T defaultValue = default!) => GetKeyedValue("", defaultValue);
    public T? GetValue<T>() where T : struct => GetKeyedValue<T>("");
    
    [return: NotNullIfNotNull(nameof(defaultValue))]
    public T GetKeyedValue<T>(string key, T defaultValue = default!)
    {
        // defaultValue is used only when Data is null or the key is missing. A present key is
        // always deserialized as T.
        if (!Data.HasValue || !Data.Value.TryGetProperty(key, out var obj))
            return defaultValue;
        return JsonSerializer.Deserialize<T>(obj)!;
    }
    
    public T? GetKeyedValue<T>(string key) where T : struct
    {
        if (!Data.HasValue || !Data.Value.TryGetProperty(key, out var obj))
            return null;
        return JsonSerializer.Deserialize<T>(obj);
    }
}
