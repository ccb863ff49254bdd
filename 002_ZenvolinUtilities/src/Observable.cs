using System;
using System.Collections.Generic;

namespace Zenvolin.Utilities;

/// <summary>
/// An <see cref="INotifyValueChanged{T}"/> that wraps a <see cref="T"/>.
/// </summary>
public class Observable<T> : INotifyValueChanged<T> {
	private T _value;

	/// <summary>
	/// Constructs a new <see cref="Observable{T}"/>.
	/// </summary>
	/// <param name="value">The initial value.</param>
	public Observable(T value) {
		_value = value;
	}

	/// <summary>
	/// The wrapped value.
	/// </summary>
	public T Value {
		get => _value;
		set {
			var old = _value;

			// Stored before the equality check, so an equal but distinct instance still replaces
			// the held one, and handlers already read the new Value.
			SetValueWithoutNotify(value);

			// Uses the type's default equality comparer; equal values, including two nulls, raise
			// no event.
			if(EqualityComparer<T>.Default.Equals(old, value))
				return;

			Changed?.Invoke(this, new ValueChangedEventArgs<T>(old, value));
		}
	}

	/// <inheritdoc />
	public event EventHandler<ValueChangedEventArgs<T>>? Changed;

	/// <summary>
	/// Sets <see cref="Value"/> without notifying event handlers in <see cref="Changed"/> in case of a change in value.
	/// </summary>
	/// <param name="value">The value.</param>
	protected void SetValueWithoutNotify(T value) {
		_value = value;
	}
}
