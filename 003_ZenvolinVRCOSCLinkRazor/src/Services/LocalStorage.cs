/*
 * Implements IStorage over browser local storage through Blazored's ILocalStorageService. Set and
 * Get pass straight to the service, and Get returns the supplied default when the key is absent.
 * Value first loads the stored value or default, then returns one StorageValue per key from
 * _values.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Blazored.LocalStorage;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

/// <inheritdoc />
public class LocalStorage : IStorage
{
	private readonly ILocalStorageService _storage;
	private readonly ConcurrentDictionary<string, object> _values = new();

	/// <inheritdoc cref="LocalStorage" />
	public LocalStorage(ILocalStorageService storage)
	{
		_storage = storage;
	}

	/// <inheritdoc />
	public ValueTask Set<T>(string key, T value, CancellationToken cancellationToken = default)
		=> _storage.SetItemAsync(key, value, cancellationToken);

	/// <inheritdoc />
	public async ValueTask<T> Get<T>(string key, T defaultValue, CancellationToken cancellationToken = default)
	{
		if (await _storage.ContainKeyAsync(key, cancellationToken))
			return await _storage.GetItemAsync<T>(key, cancellationToken);
		else
			return defaultValue;
	}

	/// <inheritdoc />
	public async ValueTask<StorageValue<T>> Value<T>(string key, T defaultValue, CancellationToken cancellationToken = default)
	{
		defaultValue = await Get(key, defaultValue, cancellationToken);
		// Only the first call for a key creates the entry, seeded with the loaded value. Later
		// calls share that object, and asking for a different T with the same key throws.
		var o = _values.GetOrAdd(key, static (name, arg) =>
		{
			return new StorageValue<T>(arg.@this, name, arg.defaultValue);
		}, (@this: this, defaultValue));

		return o as StorageValue<T> ?? throw new ArgumentException($"Storage Value already exists but is of a different type ({o})");
	}
}
