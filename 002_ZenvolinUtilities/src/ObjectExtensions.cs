/*
 * Wraps any single value, null included, as a read-only list holding exactly that one element.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenvolin.Utilities;

public static class ObjectExtensions
{
    public static IReadOnlyList<T> Yield<T>(this T t) =>
        new YieldEnumerable<T>(t);

    private readonly struct YieldEnumerable<T>(T value) : IReadOnlyList<T>
    {
        private readonly T value = value;

        public int Count => 1;
        /// <summary>
        /// Only index 0 is valid; any other index, negative included, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T this[int index] => index switch
        {
            0 => this.value,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
        /// <summary>
        /// Each enumeration yields the stored value once.
        /// </summary>
        public IEnumerator<T> GetEnumerator() { yield return this.value; }
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
