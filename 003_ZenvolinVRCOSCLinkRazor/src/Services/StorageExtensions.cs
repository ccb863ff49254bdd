/*
 * Helpers for storage values: one builds a wrapper from a template and subscribes a handler, and
 * the others derive a new value, persist it with Set, then return it.
 */
using System.Numerics;
namespace Zenvolin.VRC.OSCLink.Razor.Services;

public static class StorageExtensions
{
	/// <summary>
	/// The template supplies the key and default. Each call adds onChanged again, and with caching
	/// storages that handler lands on the shared wrapper.
	/// </summary>
	public static async ValueTask<StorageValue<T>?> Value<T>(this IStorage storage, StorageValue<T> defaultValue, StorageValueChanged<T> onChanged, CancellationToken cancellationToken = default) {
		var value = await storage.Value(defaultValue.Key!, defaultValue.Value, cancellationToken);
		value!.Changed += onChanged;
		return value;
	}
}

public static class StorageValueExtensions
{
	/// <summary>
	/// A stored false becomes true, is saved, and true is returned.
	/// </summary>
	public static async ValueTask<bool> Toggle(this StorageValue<bool> value, CancellationToken cancellationToken = default) {
		var newValue = !value.Value;
		await value.Set(newValue, cancellationToken);
		return newValue;
    }

	/// <summary>
	/// Adds T.One, so 4 becomes 5; Decrement likewise turns 4 into 3.
	/// </summary>
	public static async ValueTask<T> Increment<T>(this StorageValue<T> value, CancellationToken cancellationToken = default) where T : INumberBase<T> {
		var newValue = value.Value + T.One;
		await value.Set(newValue, cancellationToken);
		return newValue;
	}

	public static async ValueTask<T> Decrement<T>(this StorageValue<T> value, CancellationToken cancellationToken = default) where T : INumberBase<T> {
		var newValue = value.Value - T.One;
		await value.Set(newValue, cancellationToken);
		return newValue;
	}
}
