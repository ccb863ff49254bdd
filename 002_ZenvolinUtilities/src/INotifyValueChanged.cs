namespace Zenvolin.Utilities;

/// <summary>
/// A value holder that raises <see cref="Changed"/> when its value changes.
/// </summary>
public interface INotifyValueChanged<T>
{
	T Value { get; set; }

	/// <summary>
	/// Raised after the value has changed, with the old and the new value.
	/// </summary>
	event EventHandler<ValueChangedEventArgs<T>>? Changed;
}
