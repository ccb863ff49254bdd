/*
 * Implements IStorage over browser session storage through Blazored's ISessionStorageService. Set
 * writes straight through, and Get checks the key first, returning the given default when it is
 * absent. Value loads the stored value or default and returns one StorageValue per key, cached in
 * _values.
 */
using Blazored.SessionStorage;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

/// <inheritdoc />
public class SessionStorage : IStorage
{
	private readonly ISessionStorageService _storage;
	private readonly ConcurrentDictionary<string, object> _values = new();

	/// <inheritdoc cref="SessionStorage" />
	public SessionStorage(ISessionStorageService storage)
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
		// The loaded value seeds only the entry made on the first call for a key. Later calls
		// reuse it, and a mismatched T throws an ArgumentException.
		var o = _values.GetOrAdd(key, static (name, arg) =>
		{
			return new StorageValue<T>(arg.@this, name, arg.defaultValue);
		}, (@this: this, defaultValue));

		return o as StorageValue<T> ?? throw new ArgumentException($"Storage Value already exists but is of a different type ({o})");
	}
}
