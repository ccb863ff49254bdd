/*
 * Stores typed values by key, reading them back with a caller-supplied default or as a
 * StorageValue wrapper. The attributes keep T's public properties from being trimmed.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zenvolin.VRC.OSCLink.Razor.Services;

public interface IStorage
{
    ValueTask Set<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)]T>(string key, T value, CancellationToken cancellationToken = default);

    ValueTask<T> Get<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)]T>(string key, T defaultValue, CancellationToken cancellationToken = default);

    ValueTask<StorageValue<T>> Value<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)]T>(string key, T defaultValue, CancellationToken cancellationToken = default);

}

/// <summary>
/// Callback signature that receives the new value.
/// </summary>
public delegate void StorageValueChanged<in T>(T value);
