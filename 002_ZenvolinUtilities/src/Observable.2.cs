/*
 * Holds a value and raises Changed with the old and new values whenever the Value setter stores
 * one the default comparer treats as different.
 */
using System;
using System.Collections.Generic;

namespace Zenvolin.Utilities;

public class Observable<T>(T value) : INotifyValueChanged<T>
{
    private T _value = value;

    public T Value
    {
        get => this._value;
        set
        {
            T oldValue = this._value;
            this.SetValueWithoutNotify(value);
            // Compared after storing, so an equal value is still written but raises no event.
            if (EqualityComparer<T>.Default.Equals(oldValue, value))
                return;
            this.Changed?.Invoke(this, new ValueChangedEventArgs<T>(oldValue, value));
        }
    }

    protected void SetValueWithoutNotify(T value) => this._value = value;

    public event EventHandler<ValueChangedEventArgs<T>> Changed;
}
