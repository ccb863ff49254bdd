using System.Collections;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

/// <summary>
/// Could be described as syntax-sugar for some compare and change operations.
/// I don't like writing boiler-plate comparers many, many times. These methods
/// help with that.
/// </summary>
/// <remarks>
/// Use default(T) to reset.
/// </remarks>
public static class ChangeDetection
{
    public static bool Equals<T>(T value, T other)
    {
        return EqualityComparer<T>.Default.Equals(value, other);
    }
    
    /// <summary>Compares <paramref name="value"/> with <paramref name="field"/>.</summary>
    /// <returns><paramref name="value"/></returns>
    /// <param name="field">Point of comparison</param>
    /// <param name="value">Point of comparison and returned value</param>
    /// <param name="changed">Whether <paramref name="value"/> and <paramref name="field"/> are equal</param>
    public static T Equals<T>(T field, T value, out bool changed)
    {
        // changed receives true when the values are equal, the opposite of its name.
        changed = Equals(field, value);
        return value;
    }
    
    /// <summary>Compares <paramref name="value"/> with <paramref name="field"/> before assigning it.</summary>
    /// <returns>Whether <paramref name="value"/> was stored in <paramref name="field"/></returns>
    /// <param name="field">Storage to be compared and written to</param>
    /// <param name="value">Point of comparison and written value</param>
    public static bool SetValue<T>(ref T field, T value)
    {
        var old = field;
        // The assignment always happens; the method returns true only when the new value differs
        // from the old.
        var changed = Equals(old, field = value);
        return !changed;
    }
    
    /// <inheritdoc cref="SetValue{T}(ref T,T)"/>
    /// <param name="id">Value increments if the value has changed</param>
    public static bool SetValue<T>(ref T field, T value, ref int id)
    {
        // The id is incremented only on a real change, and atomically, so concurrent setters each
        // count.
        if (!SetValue(ref field, value)) return false;
        Interlocked.Increment(ref id);
        return true;
    }

    /// <inheritdoc cref="SetValue{T}(ref T,T)"/>
    /// <param name="onChange">Callback invoked if the value has changed</param>
    public static bool SetValue<T>(ref T field, T value, EventCallback<T> onChange)
        => SetValue(ref field, value, () => onChange.InvokeAsync(value));
    
    /// <inheritdoc cref="SetValue{T}(ref T,T)"/>
    /// <param name="onChange">Callback invoked if the value has changed</param>
    public static bool SetValue<T>(ref T field, T value, Action onChange)
    {
        var old = field;
        field = value;
        // field is already overwritten before the comparison, so an equal value is still written.
        var changed = Equals(old, field);

        if (changed) return false;

        // onChange runs synchronously after the store; an EventCallback overload starts
        // InvokeAsync without awaiting it.
        onChange();
        return true;
    }
    
    /// <summary>Compares <paramref name="field"/>, and finds a matching <paramref name="value"/></summary>
    /// <returns> First matching item; otherwise active item</returns>
    /// <param name="field">Storage to be compared and written to, in case of a match</param>
    /// <param name="predicate">The match condition</param>
    /// <param name="items">Collection to search in</param>
    public static T GetValue<T>(
        ref T field, Predicate<T> predicate, IEnumerable<T> items)
    {
        // The current value is kept while it still matches; otherwise the first match in items
        // replaces it, and with no match field stays unchanged.
        if (predicate(field))
            return field;

        foreach (var item in items)
            if (predicate(item))
                return field = item;
        
        return field;
    }

    /// <inheritdoc cref="Microsoft.AspNetCore.Components.ParameterView.GetValueOrDefault{T}(string)"/>
    /// <param name="newValue">The value in <paramref name="view"/></param>
    /// <returns>Whether <paramref name="newValue"/> is changed with <paramref name="value"/>.</returns>
    public static bool IsChanged<T>(this ParameterView view, T value, out T newValue, [CallerArgumentExpression("value")] string name = "")
    {
        // The parameter name comes from the argument expression, so the argument must be a plain
        // member whose text equals the parameter name, e.g. Value.
        newValue = view.GetValueOrDefault<T>(name)!;
        return !Equals(value, newValue);
    }
}
