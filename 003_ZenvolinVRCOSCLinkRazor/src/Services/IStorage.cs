using System.Threading;
using System.Threading.Tasks;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

/// <summary>Represents a local Storage mechanism, e.g. LocalStorage, SessionStorage or MemoryStorage.</summary>
public interface IStorage
{
    /// <summary>Save a value to storage without closing the app context.</summary>
    /// <param name="key">The value to identify the storage item by.</param>
    /// <param name="value">The value to store in the storage.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <typeparam name="T">The type of value to store.</typeparam>
    ValueTask Set<T>(string key, T value, CancellationToken cancellationToken = default);

    /// <summary>Get a value from storage without closing the app context.</summary>
    /// <param name="key">The value to identify the storage item by.</param>
    /// <param name="defaultValue">The value to return if no value was found.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <typeparam name="T">The type of value to get.</typeparam>
    /// <returns>The value stored in storage.</returns>
    ValueTask<T> Get<T>(string key, T defaultValue, CancellationToken cancellationToken = default);
    
    /// <summary>Get a value from storage without closing the app context.</summary>
    /// <param name="key">The value to identify the storage item by.</param>
    /// <param name="defaultValue">The value to return if no value was found.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <typeparam name="T">The type of value to get.</typeparam>
    /// <returns>The value stored in storage.</returns>
    ValueTask<StorageValue<T>> Value<T>(string key, T defaultValue, CancellationToken cancellationToken = default);
}

/// <summary>
/// Because T is contravariant, a handler that accepts a base type can be used where a handler for a
/// derived type is expected.
/// </summary>
public delegate void StorageValueChanged<in T>(T value);
