using Microsoft.AspNetCore.Components;
using Zenvolin.Utilities;
using System.Reflection;
using System.Text;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions.ComponentStyling;

/// <summary>Marks a property of a Razor component as contributing to the rendered css variable list.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class CssVariableAttribute : Attribute
{
    public CssVariableAttribute(string name)
    {
        this.Name = name;
    }

    /// <summary>The name of the css variable. Usually prepended with <c>--</c>.</summary>
    public string Name { get; }
}

public static class ComponentCssVariableExtensions
{
    /// <summary>
    /// The cache is a plain Dictionary and is not synchronized. Concurrent first-time lookups for
    /// different types may corrupt it.
    /// </summary>
    private static readonly Dictionary<Type, (PropertyInfo, CssVariableAttribute)[]>
        PropCache = [];

    private static (PropertyInfo, CssVariableAttribute)[] GetProperties(Type type)
    {
        if (PropCache.TryGetValue(type, out var props))
        {
            return props;
        }

        // Reflection runs once per component type. Only public, readable instance properties with
        // CssVariable are kept.
        return PropCache[type] = type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x is not null && x.CanRead)
            .WithAttribute<CssVariableAttribute>()
            .ToArray();
    }

    /// <summary>Renders css variables specified on the given component type.</summary>
    public static string RenderCssVariables(this ComponentBase component)
    {
        var sb = new StringBuilder();

        // Grab all properties of the given type that has [CssVariable]
        var propertyAttrTuples = GetProperties(component.GetType());

        // index counts only variables actually written, so skipped nulls never leave a stray
        // separator. Example: values A=1, B=null, C=2 give "--a: 1;--c: 2".
        int index = 0;
        foreach ((var prop, var attr) in propertyAttrTuples)
        {
            // Get the value
            var value = prop.GetValue(component);

            // No value, no variable, skip
            if (value is null)
                continue;

            if (index++ != 0)
                sb.Append(';');

            // Render variable
            sb.Append($"{attr.Name}: {value}");
        }

        return sb.ToString();
    }
}
