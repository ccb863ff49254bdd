/*
 * A value bound to a storage key, kept in memory. Reading returns the cached copy, while writing
 * updates it, persists it through IStorage and then raises Changed. StorageExtensions loads a
 * stored value from a default and subscribes a handler. StorageValueExtensions builds toggle and
 * step operations on top of Set.
 */
using System.Numerics;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

public class StorageValue<T>(IStorage storage, string key, T value)
{
    private T _value = value;

    /// <summary>
    /// These constructors leave storage null. StorageExtensions.Value reads only Key and Value from
    /// such a default.
    /// </summary>
    public StorageValue(T placeholder)
        : this(null!, null!, placeholder)
    {
    }

    public StorageValue(string key, T placeholder)
        : this(null!, key, placeholder)
    {
    }

    public string Key { get; } = key;

    public T Value
    {
        get => _value;
        // The setter does not await Set, so persisting and Changed may finish after the assignment
        // returns.
        set => Set(value);
    }

    public async Task Set(T value, CancellationToken cancellationToken = default)
    {
        // The cached value changes before storage is awaited, and Changed fires only after storage
        // completes.
        _value = value;
        await storage.Set(Key, value, cancellationToken);

        Changed?.Invoke(value);
    }

    public event StorageValueChanged<T>? Changed;

    public override string ToString()
    {
        // For example, key theme with bool gives theme<System.Boolean>.
        return $"{Key}<{typeof(T)}>";
    }
}

public static class StorageExtensions
{
    public static async ValueTask<StorageValue<T>> Value<T>(
        this IStorage storage,
        StorageValue<T> defaultValue,
        StorageValueChanged<T> onChanged,
        CancellationToken cancellationToken = default
    )
    {
        StorageValue<T> value = await storage.Value(
            defaultValue.Key,
            defaultValue.Value,
            cancellationToken
        );
        value.Changed += onChanged;

        return value;
    }
}

public static class StorageValueExtensions
{
    public static async ValueTask<bool> Toggle(
        this StorageValue<bool> value,
        CancellationToken cancellationToken = default
    )
    {
        var newValue = !value.Value;

        await value.Set(newValue, cancellationToken);
        return newValue;
    }

    public static async ValueTask<T> Increment<T>(
        this StorageValue<T> value,
        CancellationToken cancellationToken = default
    )
        where T : INumberBase<T>
    {
        // For example, 4 becomes 5, which is persisted before being returned.
        var newValue = value.Value + T.One;

        await value.Set(newValue, cancellationToken);
        return newValue;
    }

    public static async ValueTask<T> Decrement<T>(
        this StorageValue<T> value,
        CancellationToken cancellationToken = default
    )
        where T : INumberBase<T>
    {
        var newValue = value.Value - T.One;

        await value.Set(newValue, cancellationToken);
        return newValue;
    }
}
