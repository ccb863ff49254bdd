/*
 * Backs IStorage with Blazored browser local storage. It caches one StorageValue per key, so
 * repeated Value calls for the same key share a single object and its Changed event.
 */
using System.Collections.Concurrent;
using Blazored.LocalStorage;
namespace Zenvolin.VRC.OSCLink.Razor.Services;

public class LocalStorage(ILocalStorageService storage) : IStorage {
	private readonly ConcurrentDictionary<string, object> _values = new();

	/// <inheritdoc />
	public ValueTask Set<T>(string key, T value, CancellationToken cancellationToken = default)
		=> storage.SetItemAsync(key, value, cancellationToken);

	/// <inheritdoc />
	public async ValueTask<T?> Get<T>(string key, T defaultValue, CancellationToken cancellationToken = default)
		=> await storage.ContainKeyAsync(key, cancellationToken)
			? await storage.GetItemAsync<T>(key, cancellationToken)
			: defaultValue;

	/// <inheritdoc />
	public async ValueTask<StorageValue<T>?> Value<T>(string key, T defaultValue, CancellationToken cancellationToken = default) {
		// A stored entry replaces the given default before the wrapper is built. If the key is
		// already cached, this result is discarded and the existing wrapper returned.
		defaultValue = await Get<T>(key, defaultValue, cancellationToken);
		var value = _values.GetOrAdd(key, static (name, arg)
				=> new StorageValue<T>(arg.@this, name, arg.defaultValue), (@this: this, defaultValue));
		// Asking for a cached key with a different T throws ArgumentException rather than
		// returning null.
		return value as StorageValue<T>
			?? throw new ArgumentException($"Storage Value already exists but is of a different type ({value})");
	}
}
