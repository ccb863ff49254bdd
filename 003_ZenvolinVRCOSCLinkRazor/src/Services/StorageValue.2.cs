namespace Zenvolin.VRC.OSCLink.Razor.Services;

public class StorageValue<T>(IStorage? storage, string? key, T value) {
	/// <summary>
	/// Constructs a value without storage or a key, useful only to reserve a value on which to bind in a razor component.
	/// This function will not store any value of this instance.
	/// </summary>
    public StorageValue(T placeholder) : this(null, null, placeholder) { }

	/// <summary>
	/// Constructs a value without storage, useful only to reserve a value on which to bind in a razor component.
	/// This function will not store any value of this instance.
	/// </summary>
	public StorageValue(string? key, T placeholder) : this(null, key, placeholder) { }

	public string? Key { get; } = key;
	private readonly IStorage? _storage = storage;
	private T _value = value;

	public T Value {
        get => _value;
		// The setter starts the save without awaiting it, so storage errors are not seen by the
		// caller.
		set => Set(value);
    }

	/// <summary>
	/// The local value updates before the save, and Changed fires only after the save completes.
	/// </summary>
	public async Task Set(T value, CancellationToken cancellationToken = default) {
	    _value = value;
	    // Instances built with the placeholder constructors have no storage, so calling Set on
	    // them throws.
	    await _storage!.Set(Key!, value, cancellationToken);
	    Changed?.Invoke(value);
    }

    public event StorageValueChanged<T>? Changed;

    public override string? ToString()
		=> $"{Key}<{typeof(T)}>";
}
