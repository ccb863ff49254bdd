/*
 * Pairs the previous and new value reported to handlers of a value change.
 */
using System;

namespace Zenvolin.Utilities;

public class ValueChangedEventArgs<T>(T old, T value) : EventArgs
{
    private T old = old;
    private T value = value;

    public T Old => this.old;
    public T Value => this.value;
}
