/*
 * Turns the JSON-parsed values of a state property back into CLR values and builds OSC avatar
 * parameter addresses. DeserializeValue uses OscTypeToClrType to pick each element's target type
 * from the character at the same position in the OscType tag string.
 */
using System.Text.Json;

namespace Zenvolin.VRC.OSCLink.Shared;

public static class StatePropertyExtensions
{
    /// <summary>
    /// Web defaults are shared by every call and match names case-insensitively.
    /// </summary>
    private static JsonSerializerOptions options = new(JsonSerializerDefaults.Web);
    
    /// <summary>
    /// Returns the deserialized <see cref="IStatePropertyValue.Value"/>.
    /// </summary>
    public static object[] DeserializeValue(this IStatePropertyValue prop, string? name = null)
    {
        if (prop.Value == null)
            return [];
        
        // Slots that are not a JsonElement, hold a JSON array or object, or fail to deserialize
        // are left null rather than copied.
        var result =  new object[prop.Value.Length];
        for (var x = 0; x < prop.Value.Length; x++)
        {
            if (prop.Value[x] is JsonElement element)
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.Array:
                    case JsonValueKind.Object:
                        // We don't support these values directly.
                        break;
                    default:
                        // OscType must have at least as many characters as Value has elements. An
                        // unknown tag throws NotSupportedException before the try block, so that
                        // error is not caught here.
                        var type = prop.OscType[x];
                        var clrType = OscTypeToClrType(type);
                        try
                        {
                            result[x] = JsonSerializer.Deserialize(element, clrType, options)!;
                        }
                        catch
                        {
                            name ??= (prop as StatePropertyUpdateModel)?.Path;
                            Console.WriteLine($"Error while deserializing '{type}' value {x} for property {name} (got {element})");
                        }

                        break;
                }
            }
        }
        
        return result;
    }

    public static Type OscTypeToClrType(char type)
    {
        return type switch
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
    }
    
    /// <summary>
    /// Example: "Hat Toggle" becomes "/avatar/parameters/Hat_Toggle".
    /// </summary>
    public static string ParameterToAddress(this string parameter) =>
        "/avatar/parameters/" + parameter.Replace(" ", "_");
}
