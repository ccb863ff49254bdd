/*
 * Turns JSON-carried property values back into CLR objects and maps parameter names to avatar OSC
 * addresses. Each value is typed by the OscType character at the same index. Web defaults make
 * property names camel-case and case-insensitive.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Zenvolin.VRC.OSCLink.Shared;

public static class StatePropertyExtensions
{
    private static readonly JsonSerializerOptions options = new (JsonSerializerDefaults.Web);
    
    /// <summary>
    /// Deserializes the property value from a <see cref="JsonElement"/>, as that is what's sendt to the hub.
    /// </summary>
    public static object?[] DeserializeValue(this IStatePropertyValue prop)
    {
        // A null Value gives an empty array.
        if (prop.Value is null)
            return Array.Empty<object>();
        
        var values = new object?[prop.Value!.Length];
        for (var index = 0; index < prop.Value.Length; index++)
        {
            var element = prop.Value[index];
            
            // Only scalar JsonElements are converted; object, array and non-JsonElement entries
            // are left null in the result.
            if (element is JsonElement { ValueKind: not (JsonValueKind.Object or JsonValueKind.Array) } jsonElement)
            {
                // OscType needs one character per value, e.g. "if" gives int then float; an
                // unknown character throws NotSupportedException.
                var type = OscTypeToClrType(prop.OscType![index]);
                values[index] = JsonSerializer.Deserialize(jsonElement, type, options);
            }
        }
        return values;
    }
    
    public static Type OscTypeToClrType(char type) => type switch
    {
        'T' => typeof(bool),
        'F' => typeof(bool),
        'N' => typeof(object),
        'I' => typeof(float),
        'i' => typeof(int),
        'h' => typeof(long),
        'f' => typeof(float),
        'd' => typeof(double),
        'c' => typeof(char),
        's' => typeof(string),
        'b' => typeof(byte[]),
        't' => typeof(DateTime),
        _ => throw new NotSupportedException()
    };
    
    public static string ParameterToAddress(string parameter)
    {
        // Spaces become underscores, e.g. "Ear Wiggle" gives "/avatar/parameters/Ear_Wiggle".
        return $"/avatar/parameters/{parameter.Replace(" ", "_")}";
    }
}
